#pragma warning disable 1591

namespace SybeBex {
    
    
    /// <summary>
    ///  This class was auto-generated with a tool
    ///
    ///  Runtime Version:17.0.0.0
    ///
    ///      Changes to this file may lead to incorrect behavior and will be lost if
    ///      the code is regenerated.
    ///
    /// </summary>
    public partial class Resource {
        
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
