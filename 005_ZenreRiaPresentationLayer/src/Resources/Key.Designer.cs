namespace ZenreRia.PresentationLayer.Resources {
    /// <summary>
    ///   Třída určená pro řetězcové prostředky, atd., které vyhledávají lokalizaci.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Key {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Key() {
        }
        
        /// <summary>
        ///   Vrací zpětně zabalenou instanci ResourceManager použitou touto třídou.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZenreRia.PresentationLayer.Resources.Key", typeof(Key).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Nahrazuje vlastnost CurrentUICulture aktuálního vlákna pro všechna
        ///   vyhledávání prostředků přidružená k této třídě.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string GetRegisterPath {
            get {
                return ResourceManager.GetString("GetRegisterPath", resourceCulture);
            }
        }
        
        internal static string Read_Load_Profile_meter {
            get {
                return ResourceManager.GetString("Read_Load_Profile_meter", resourceCulture);
            }
        }
        
        internal static string Read_Register_meter {
            get {
                return ResourceManager.GetString("Read_Register_meter", resourceCulture);
            }
        }
        
        internal static string Read_Register_ZDUE {
            get {
                return ResourceManager.GetString("Read_Register_ZDUE", resourceCulture);
            }
        }
        
        internal static string Save_profile_meter {
            get {
                return ResourceManager.GetString("Save_profile_meter", resourceCulture);
            }
        }
        
        internal static string Save_register_meter {
            get {
                return ResourceManager.GetString("Save_register_meter", resourceCulture);
            }
        }
        
        internal static string Save_register_ZDUE {
            get {
                return ResourceManager.GetString("Save_register_ZDUE", resourceCulture);
            }
        }
    }
}
