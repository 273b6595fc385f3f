namespace ZenreRia.PresentationLayer.Resources {
    /// <summary>
    ///   Třída určená pro řetězcové prostředky, atd., které vyhledávají lokalizaci.
    /// </summary>
    // Tuto třídu vygenerovala třída StronglyTypedResourceBuilder
    // pomocí programu jako je ResGen nebo Visual Studio.
    // Chcete-li přidat nebo odebrat člena, upravte soubor .ResX a potom
    // tento soubor znovu spusťte s parametrem /str nebo znovu vytvořte projekt VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Variable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Variable() {
        }
        
        /// <summary>
        ///   Vrací zpětně zabalenou instanci ResourceManager použitou touto třídou.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZenreRia.PresentationLayer.Resources.Variable", typeof(Variable).Assembly);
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
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec podobný Connect.
        /// </summary>
        public static string Connect {
            get {
                return ResourceManager.GetString("Connect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec podobný Disconnect.
        /// </summary>
        public static string Disconnect {
            get {
                return ResourceManager.GetString("Disconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec podobný Establish connection.
        /// </summary>
        public static string EstablishConnection {
            get {
                return ResourceManager.GetString("EstablishConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec podobný No data available.
        /// </summary>
        public static string Nodata {
            get {
                return ResourceManager.GetString("Nodata", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec podobný Open file.
        /// </summary>
        public static string OpenFile {
            get {
                return ResourceManager.GetString("OpenFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec podobný .par.
        /// </summary>
        public static string Par {
            get {
                return ResourceManager.GetString("Par", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec podobný Read register.
        /// </summary>
        public static string ReadRegister {
            get {
                return ResourceManager.GetString("ReadRegister", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec podobný .rg.
        /// </summary>
        public static string Rg {
            get {
                return ResourceManager.GetString("Rg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec podobný Write register.
        /// </summary>
        public static string WriteData {
            get {
                return ResourceManager.GetString("WriteData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Hledá lokalizovaný řetězec podobný .xml.
        /// </summary>
        public static string Xml {
            get {
                return ResourceManager.GetString("Xml", resourceCulture);
            }
        }
    }
}
