namespace SpindleSSMSAddInCore {
    internal partial class Keys {
    }
}
