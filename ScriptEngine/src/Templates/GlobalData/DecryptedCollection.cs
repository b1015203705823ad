using System.Collections.Generic;
using System.Threading.Tasks;
using ScriptEngine.Decryptor;

namespace ScriptEngine.Templates.GlobalData
{
    /// <summary>
    /// Decrypted procedure text, keyed "Schema;Procedure": UpdateData sets the DecryptedText field.
    /// </summary>
    class DecryptedCollection : IGlobalData
    {
        SqlDecryptor2005 _decryptor;

        #region IGlobalData Members

        public Task LoadDataAsync(string connectionString)
        {
            _decryptor = new SqlDecryptor2005(connectionString);
            return Task.FromResult(0);
        }

        public void UpdateData(string name, Dictionary<string, string> fields, Dictionary<string, Dictionary<string, List<string>>> collections)
        {
            string[] parts = name.Split(';');
            fields["DecryptedText"] = _decryptor.Decrypt(parts[0], parts[1]);
        }

        #endregion
    }
}
