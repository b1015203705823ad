using System.Collections.Generic;
using System.Linq;

namespace ScriptEngine
{
    /// <summary>
    /// Scripting options that are specific for deployment scripting
    /// </summary>
    public class DeploymentOptions
    {
        /// <summary>
        /// Set and get name of the Dependency order file for deployment scenario
        /// </summary>
        public string DependencyOrderFile { get; set; }
        
        /// <summary>
        /// Set and get list of regular ex presentation of the list of regular expression indicated the properties of the item
        /// that effect on deployment dependency. If item have international name - changing it is not effect deployment dependency
        /// </summary>
        public List<string> DependencyProperties { get; set; }
        
        /// <summary>
        /// Set and get the list of types that effect on deployment dependencies. Metadata item with types contained in the list are added to 
        /// dependncy order file.  
        /// </summary>
        public List<string> DependencyTypes { get; set; }
        
        /// <summary>
        /// Replaced item consist of from and to strings.  
        /// </summary>
        public class ReplaceItem
        {
            /// <summary>
            /// Setter and getter for substitution from string 
            /// </summary>
            public string ReplaceFrom { get; set; }
            
            
            /// <summary>
            /// Setter and getter for substitution to string
            /// </summary>
            public string ReplaceTo{ get; set; }
        }
       
        /// <summary>
        /// Setter and getter for the free form substitution. Substitution items are contained in the list. 
        /// </summary>
        public List<ReplaceItem> Replace { get; set; }
        
        /// <summary>
        /// Free form substitution in the dependency order file. It works after the dependency order file is created.
        /// Substitution items in this case are contained in the list. 
        /// </summary>
        public List<ReplaceItem> DependencyOrderFileReplace { get; set; }
    }                         
}
