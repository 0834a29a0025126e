namespace PELDARIX.Resources.Client {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Strings {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal Strings() {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("PELDARIX.Resources.Client.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string S4001 {
            get {
                return ResourceManager.GetString("S4001", resourceCulture);
            }
        }

        public static string S4002 {
            get {
                return ResourceManager.GetString("S4002", resourceCulture);
            }
        }

        public static string S4003 {
            get {
                return ResourceManager.GetString("S4003", resourceCulture);
            }
        }

        public static string S4004 {
            get {
                return ResourceManager.GetString("S4004", resourceCulture);
            }
        }

        public static string S4005 {
            get {
                return ResourceManager.GetString("S4005", resourceCulture);
            }
        }

        public static string S4006 {
            get {
                return ResourceManager.GetString("S4006", resourceCulture);
            }
        }

        public static string S4007 {
            get {
                return ResourceManager.GetString("S4007", resourceCulture);
            }
        }

        public static string S4008 {
            get {
                return ResourceManager.GetString("S4008", resourceCulture);
            }
        }

        public static string S4009 {
            get {
                return ResourceManager.GetString("S4009", resourceCulture);
            }
        }

        public static string S4010 {
            get {
                return ResourceManager.GetString("S4010", resourceCulture);
            }
        }

        public static string S4011 {
            get {
                return ResourceManager.GetString("S4011", resourceCulture);
            }
        }

        public static string S4012 {
            get {
                return ResourceManager.GetString("S4012", resourceCulture);
            }
        }

        public static string S4013 {
            get {
                return ResourceManager.GetString("S4013", resourceCulture);
            }
        }

        public static string S4014 {
            get {
                return ResourceManager.GetString("S4014", resourceCulture);
            }
        }

        public static string S4015 {
            get {
                return ResourceManager.GetString("S4015", resourceCulture);
            }
        }

        public static string S4016 {
            get {
                return ResourceManager.GetString("S4016", resourceCulture);
            }
        }

        public static string S4017 {
            get {
                return ResourceManager.GetString("S4017", resourceCulture);
            }
        }

        public static string S4018 {
            get {
                return ResourceManager.GetString("S4018", resourceCulture);
            }
        }

        public static string S4019 {
            get {
                return ResourceManager.GetString("S4019", resourceCulture);
            }
        }

        public static string S4020 {
            get {
                return ResourceManager.GetString("S4020", resourceCulture);
            }
        }

        public static string S4021 {
            get {
                return ResourceManager.GetString("S4021", resourceCulture);
            }
        }

        public static string S4022 {
            get {
                return ResourceManager.GetString("S4022", resourceCulture);
            }
        }

        public static string S4023 {
            get {
                return ResourceManager.GetString("S4023", resourceCulture);
            }
        }

        public static string S4024 {
            get {
                return ResourceManager.GetString("S4024", resourceCulture);
            }
        }

        public static string S4025 {
            get {
                return ResourceManager.GetString("S4025", resourceCulture);
            }
        }

        public static string S4026 {
            get {
                return ResourceManager.GetString("S4026", resourceCulture);
            }
        }

        public static string S4027 {
            get {
                return ResourceManager.GetString("S4027", resourceCulture);
            }
        }

        public static string S4028 {
            get {
                return ResourceManager.GetString("S4028", resourceCulture);
            }
        }

        public static string S4029 {
            get {
                return ResourceManager.GetString("S4029", resourceCulture);
            }
        }

        public static string S4030 {
            get {
                return ResourceManager.GetString("S4030", resourceCulture);
            }
        }

        public static string S4031 {
            get {
                return ResourceManager.GetString("S4031", resourceCulture);
            }
        }

        public static string S4032 {
            get {
                return ResourceManager.GetString("S4032", resourceCulture);
            }
        }

        public static string S4033 {
            get {
                return ResourceManager.GetString("S4033", resourceCulture);
            }
        }

        public static string S4034 {
            get {
                return ResourceManager.GetString("S4034", resourceCulture);
            }
        }

        public static string S4035 {
            get {
                return ResourceManager.GetString("S4035", resourceCulture);
            }
        }

        public static string S4036 {
            get {
                return ResourceManager.GetString("S4036", resourceCulture);
            }
        }

        public static string S4037 {
            get {
                return ResourceManager.GetString("S4037", resourceCulture);
            }
        }

        public static string S4038 {
            get {
                return ResourceManager.GetString("S4038", resourceCulture);
            }
        }

        public static string S4039 {
            get {
                return ResourceManager.GetString("S4039", resourceCulture);
            }
        }

        public static string S4040 {
            get {
                return ResourceManager.GetString("S4040", resourceCulture);
            }
        }

        public static string S4041 {
            get {
                return ResourceManager.GetString("S4041", resourceCulture);
            }
        }

        public static string S4042 {
            get {
                return ResourceManager.GetString("S4042", resourceCulture);
            }
        }

        public static string S4043 {
            get {
                return ResourceManager.GetString("S4043", resourceCulture);
            }
        }

        public static string S4044 {
            get {
                return ResourceManager.GetString("S4044", resourceCulture);
            }
        }

        public static string S4045 {
            get {
                return ResourceManager.GetString("S4045", resourceCulture);
            }
        }

        public static string S4046 {
            get {
                return ResourceManager.GetString("S4046", resourceCulture);
            }
        }

        public static string S4047 {
            get {
                return ResourceManager.GetString("S4047", resourceCulture);
            }
        }

        public static string S4048 {
            get {
                return ResourceManager.GetString("S4048", resourceCulture);
            }
        }

        public static string S4049 {
            get {
                return ResourceManager.GetString("S4049", resourceCulture);
            }
        }

        public static string S4050 {
            get {
                return ResourceManager.GetString("S4050", resourceCulture);
            }
        }

        public static string S4051 {
            get {
                return ResourceManager.GetString("S4051", resourceCulture);
            }
        }

        public static string S4052 {
            get {
                return ResourceManager.GetString("S4052", resourceCulture);
            }
        }

        public static string S4053 {
            get {
                return ResourceManager.GetString("S4053", resourceCulture);
            }
        }

        public static string S4054 {
            get {
                return ResourceManager.GetString("S4054", resourceCulture);
            }
        }

        public static string S4055 {
            get {
                return ResourceManager.GetString("S4055", resourceCulture);
            }
        }

        public static string S4056 {
            get {
                return ResourceManager.GetString("S4056", resourceCulture);
            }
        }

        public static string S4057 {
            get {
                return ResourceManager.GetString("S4057", resourceCulture);
            }
        }

        public static string S4058 {
            get {
                return ResourceManager.GetString("S4058", resourceCulture);
            }
        }

        public static string S4059 {
            get {
                return ResourceManager.GetString("S4059", resourceCulture);
            }
        }

        public static string S4060 {
            get {
                return ResourceManager.GetString("S4060", resourceCulture);
            }
        }
    }
}
