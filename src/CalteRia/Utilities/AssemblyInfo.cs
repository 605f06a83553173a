using System.Reflection;

namespace CalteRia.Utilities
{
    public static class AssemblyInfo
    {
        public static string Company(this Assembly ass)
        {
            return GetAssemblyAttribute<AssemblyCompanyAttribute>(ass, delegate (AssemblyCompanyAttribute a) { return a.Company; });
        }

        public static string Product(this Assembly ass)
        {
            return GetAssemblyAttribute<AssemblyProductAttribute>(ass, delegate (AssemblyProductAttribute a) { return a.Product; });
        }

        public static string Copyright(this Assembly ass)
        {
            return GetAssemblyAttribute<AssemblyCopyrightAttribute>(ass, delegate (AssemblyCopyrightAttribute a) { return a.Copyright; });
        }

        public static string Trademark(this Assembly ass)
        {
            return GetAssemblyAttribute<AssemblyTrademarkAttribute>(ass, delegate (AssemblyTrademarkAttribute a) { return a.Trademark; });
        }

        public static string Title(this Assembly ass)
        {
            return GetAssemblyAttribute<AssemblyTitleAttribute>(ass, delegate (AssemblyTitleAttribute a) { return a.Title; });
        }

        public static string Description(this Assembly ass)
        {
            return GetAssemblyAttribute<AssemblyDescriptionAttribute>(ass, delegate (AssemblyDescriptionAttribute a) { return a.Description; });
        }

        public static string Configuration(this Assembly ass)
        {
            return GetAssemblyAttribute<AssemblyConfigurationAttribute>(ass, delegate (AssemblyConfigurationAttribute a) { return a.Configuration; });
        }

        public static string FileVersion(this Assembly ass)
        {
            return GetAssemblyAttribute<AssemblyFileVersionAttribute>(ass, delegate (AssemblyFileVersionAttribute a) { return a.Version; });
        }

        public static global::System.Version Version(this Assembly ass)
        {
            return ass.GetName().Version;
        }

        public static string VersionFull(this Assembly ass)
        {
            return Version(ass).ToString();
        }
        public static string VersionMajor(this Assembly ass)
        {
            return Version(ass).Major.ToString();
        }

        public static string VersionMinor(this Assembly ass)
        {
            return Version(ass).Minor.ToString();
        }

        public static string VersionBuild(this Assembly ass)
        {
            return Version(ass).Build.ToString();
        }

        public static string VersionRevision(this Assembly ass)
        {
            return Version(ass).Revision.ToString();
        }

        private static string GetAssemblyAttribute<T>(Assembly ass, System.Func<T, string> value) where T : System.Attribute
        {
            T attribute = (T)System.Attribute.GetCustomAttribute(ass, typeof(T));
            if (attribute != null)
            {
                return value.Invoke(attribute);
            }
            return "";
        }
    }
}
