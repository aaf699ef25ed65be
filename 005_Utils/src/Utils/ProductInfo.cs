using System;
using System.Reflection;
using System.Runtime.InteropServices;
using TORBENIX;
using Utils.Properties;

namespace Utils
{
    public class ProductInfo
    {
        #region Properties

        public static string GUID
        {
            get
            {
                Attribute[] customAttributes = Attribute.GetCustomAttributes(Assembly.GetExecutingAssembly());
                object obj = null;
                foreach (Attribute attribute in customAttributes)
                {
                    if (attribute is GuidAttribute)
                    {
                        obj = ((GuidAttribute) attribute).Value;
                        break;
                    }
                }
                return obj.ToString();
            }
        }

        public static string ProductVersionString
        {
            get
            {
                var s3 = "";
                var amBeta = false;
#if AM_BETA
				amBeta = true;
				s3 = "Beta";
#endif
                var s4 = (TORBENIX.TORBENIX.Eval
                    ? ProductInfo.Version + " " + Resources.Eval
                    : (amBeta ? ProductInfo.VersionMain + " " + s3 : ProductInfo.Version));
                return s4;
            }
        }

        public static string ProductVersionStringShort
        {
            get
            {
                var s3 = "";
                var amBeta = false;
#if AM_BETA
				amBeta = true;
				s3 = "Beta";
#endif
                var s4 = (TORBENIX.TORBENIX.Eval
                    ? ProductInfo.VersionMain + " " + Resources.Eval
                    : (amBeta ? ProductInfo.VersionMain + " " + s3 : ProductInfo.VersionMain));
                return s4;
            }
        }

        public static string CompanyProductVersionString
            => ProductInfo.CompanyName + " " + ProductInfo.ProductName + " " + ProductInfo.ProductVersionStringShort;

        public static string Version
        {
            get
            {
                var assemblyName = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location);
                var obj = assemblyName.Version.ToString() + " " + assemblyName.Name;
                var amBeta = false;
#if AM_BETA
				amBeta = true;
#endif
                if (amBeta)
                    obj += " Beta";
                return obj;
            }
        }

        public static string VersionMain
        {
            get
            {
                var assemblyName = AssemblyName.GetAssemblyName(
                    new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                return assemblyName.Version.Major + "." + assemblyName.Version.Minor + "." +
                       assemblyName.Version.Build;
            }
        }

        public static string ProductName
        {
            get
            {
                var amBeta = false;
#if AM_BETA
				amBeta = true;
#endif
                var str = 
                    "";
                if (amBeta)
                    str += "Beta";
                return str;
            }
        }

        public static string ProductNameShort
        {
            get
            {
                var amBeta = false;
#if AM_BETA
                                
				amBeta = true;
#endif
                var str = "";
                if (amBeta)
                    str += "Beta";
                return str;
            }
        }

        public static string CompanyName => "";

        public static int ProductCode => 75;

        public static string Language => "";

        public static int OemId => 2;

        public static int ResellerId => 2;

        #endregion Properties
    }
}
