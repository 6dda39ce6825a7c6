/*
 * Provides a repeating-key XOR transform for strings and byte arrays, substitution of a branding
 * name for the application name, and localized resource lookup with text replacement.
 * EncryptDecryptFiles keeps one static key buffer shared by every instance and every static call.
 * That buffer is set by either constructor or the Keys property, or it is read from a file in the
 * given folder by Encode or Decode when it is still null. Strings are XORed char by char and
 * wrapped in Base64 over UTF-16 bytes, and Decode reverses those steps. Globals wraps Encode and
 * Decode so that a failure returns the input, and Shared applies a static replacement dictionary
 * to resource strings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace time.track.logic
{
    public class EncryptDecryptFiles
    {
        /// <summary>
        /// This is static, so any constructor call replaces the key for all other callers,
        /// including the static string methods.
        /// </summary>
        private static byte[] _Keys;

        public static byte[] Keys
        {
            get
            {
                return _Keys;
            }
            set
            {
                _Keys = value;
            }
        }

        /// <summary>
        /// Fills a new 1024-byte key with random bytes. Text encoded with it can be decoded only
        /// while the same buffer stays in place, because this constructor does not persist the
        /// bytes.
        /// </summary>
        public EncryptDecryptFiles()
        {
            _Keys = new byte[1024];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(_Keys);
            }
        }


        /// <summary>
        /// Stores the caller's array reference as the shared key. A null here lets Encode and
        /// Decode load the key from the file later.
        /// </summary>
        public EncryptDecryptFiles(byte[] pKeys)
        {
            _Keys = pKeys;
        }

        public static string Encode(string pText, string path)
        {
            // Adds a trailing backslash so the concatenation forms a path, for example "C:\app"
            // becomes "C:\app\BrandingItens.dll".
            if (!path.EndsWith("\\")) path += "\\";

            // The file is read only when no key is set yet. Once loaded, the key stays for later
            // calls whatever path they pass.
            if (_Keys == null && File.Exists(path + "BrandingItens.dll"))
                _Keys = File.ReadAllBytes(path + "BrandingItens.dll");

            return Convert(pText, Sentido.OriginalFinal);
        }

        public static string Decode(string pText, string path)
        {
            if (!path.EndsWith("\\")) path += "\\";

            if (_Keys == null && File.Exists(path + "BrandingItens.dll"))
                _Keys = File.ReadAllBytes(path + "BrandingItens.dll");

            return Convert(pText, Sentido.FinalOriginal);
        }
        /// <summary>
        /// EncodeObj and DecodeObj both call ConvertObj because XOR with the same key undoes
        /// itself.
        /// </summary>
        public byte[] EncodeObj(byte[] pObj)
        {

            return ConvertObj(pObj);
        }

        public byte[] DecodeObj(byte[] pObj)
        {

            return ConvertObj(pObj);
        }

        /// <summary>
        /// Decoding undoes Base64 first and then XORs. Encoding XORs and then applies Base64, so
        /// the two directions mirror each other. Any exception, such as invalid Base64 or a null
        /// key, yields an empty string.
        /// </summary>
        private static string Convert(string pText, Sentido pSentido)
        {
            string Resultado;
            try
            {
                if (pSentido == Sentido.FinalOriginal)
                    pText = DecodeFrom64(pText);

                int i = 0;
                int k = 0;
                char[] vTxtCh = pText.ToCharArray();
                char[] vNewTxt = new char[vTxtCh.Length];

                //travessia simples da string
                for (i = 0; i < vTxtCh.Length; i++)
                {
                    // For example, 'A' (65) XOR key byte 3 gives 66 ('B'), and XOR with 3 again
                    // gives 65. Key bytes range from 0 to 255, so a char's upper 8 bits pass
                    // through unchanged.
                    vNewTxt[i] = (char)(_Keys[k] ^ vTxtCh[i]);
                    // After the last key byte the index wraps to 0, so a 1024-byte key repeats
                    // every 1024 chars.
                    if (k < _Keys.Length - 1)
                        k++;
                    else
                        k = 0;
                }
                Resultado = new string(vNewTxt);
                if (pSentido == Sentido.OriginalFinal)
                    Resultado = EncodeTo64(Resultado);
                return Resultado;
            }
            catch (Exception)
            {
                Resultado = "";
            }
            return Resultado;
        }

        public byte[] ConvertObj(byte[] pObject)
        {
            byte[] Resultado;
            try
            {
                int i = 0;
                int k = 0;
                Resultado = new byte[pObject.Length];

                //travessia simples dos bytes
                for (i = 0; i < pObject.Length; i++)
                {
                    // The same wrap-around XOR as the string version, applied per byte.
                    Resultado[i] = (byte)(_Keys[k] ^ pObject[i]);
                    if (k < _Keys.Length - 1)
                        k++;
                    else
                        k = 0;
                }

                return Resultado;
            }
            catch (Exception)
            {
                // Returns null instead of throwing, for example when the key or the input is null.
                return null;
            }
        }
        public static string EncodeTo64(string toEncode)
        {
            // UTF-16 writes two bytes per char, so the XORed char values are carried whole through
            // Base64.
            byte[] toEncodeAsBytes = System.Text.Encoding.Unicode.GetBytes(toEncode);
            string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        public static string DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
            return System.Text.Encoding.Unicode.GetString(encodedDataAsBytes);
        }
    }

    public class Globals
    {
        static readonly string _AppName = "time.track";
        static string _AppNameBranding = "time.track";

        /// <summary>
        /// When brandConfig is true, stores brandAppName for later use by ReplaceStrings and the
        /// resource map and returns it. Otherwise returns the fixed name and leaves the stored
        /// branding as it was.
        /// </summary>
        public static string GetApplicationName(bool brandConfig, string brandAppName)
        {
            string retVal = _AppName;
            try
            {
                if (brandConfig)
                {
                    _AppNameBranding = brandAppName;

                    retVal = _AppNameBranding; 
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        public static string ReplaceStrings(string pString)
        {
            string retVal = pString;
            try
            {
                // An empty branding name skips substitution. A null name makes Length throw, which
                // is caught, and the input comes back unchanged.
                if (_AppNameBranding.Length > 0)
                {
                    retVal = pString.Replace(_AppName, _AppNameBranding);
                    retVal = pString.Replace(_AppName.ToLower(), _AppNameBranding);
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        public static System.Collections.Generic.Dictionary<string, string> GetItensToTranslateOnResources()
        {
            System.Collections.Generic.Dictionary<string, string> retVal = new System.Collections.Generic.Dictionary<string, string>();
            try
            {
                // The fixed name is already lowercase, so the second Add meets a duplicate key and
                // throws. The catch keeps the map with its single entry.
                retVal.Add(_AppName , _AppNameBranding);
                retVal.Add(_AppName.ToLower(), _AppNameBranding);
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Logs failures and returns the input. Transform errors already come back as "" from
        /// EncryptDecryptFiles.Decode, so this catch mainly sees exceptions raised before the try
        /// there, such as a null path.
        /// </summary>
        public static string Decode(string pString, string path)
        {
            string sRet = pString;

            try
            {
                 sRet = EncryptDecryptFiles.Decode(pString, path);
            }
            catch (Exception e)
            {
                utils.Shared.Log.Error("error decode string", e);
            }


            return sRet;
        }

        /// <summary>
        /// Works like Decode above, but failures are swallowed without logging.
        /// </summary>
        public static string Encode(string pString, string path)
        {
            string sRet = pString;

            try
            {
                sRet = EncryptDecryptFiles.Encode(pString, path);
            }
            catch (Exception)
            {
            }


            return sRet;
        }
    }

    public class Shared
    {
        public static log4net.ILog Log => time.track.utils.Shared.Log;

        /// <summary>
        /// Pairs are applied in enumeration order, so a later pair works on the output of earlier
        /// ones.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> _Translate = new System.Collections.Generic.Dictionary<string, string>();

        public static System.Collections.Generic.Dictionary<string, string> Translate {
            get {
                return _Translate;
            }
            set {
                _Translate = value;
            }
        }

        public static string ReplaceStrings(string pText)
        {
            string retVal = pText;

            try
            {

                retVal = pText;

                foreach (System.Collections.Generic.KeyValuePair<string, string> item in _Translate)
                {
                    retVal = retVal.Replace(item.Key, item.Value);
                }
                
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Obter string do resources
        /// </summary>
        /// <param name="pId">Id da string</param>
        /// <returns>String</returns>
        public static string Rm_GetString(string pId,string culture)
        {
            string retVal = pId;

            try
            {
                // Maps each two-letter code to one culture, and the empty string uses the current
                // UI culture. Any other code, including null, matches no case and leaves retVal as
                // pId.
                switch(culture)
                {
                    case "":
                        retVal = time.track.logic.Resources.Localization.Resx.ResourceManager.GetString(pId);
                        break;
                    case "PT":
                        retVal = time.track.logic.Resources.Localization.Resx.ResourceManager.GetString(pId, System.Globalization.CultureInfo.GetCultureInfo("pt-PT"));
                        break;
                    case "EN":
                        retVal = time.track.logic.Resources.Localization.Resx.ResourceManager.GetString(pId, System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
                        break;
                    case "FR":
                        retVal = time.track.logic.Resources.Localization.Resx.ResourceManager.GetString(pId, System.Globalization.CultureInfo.GetCultureInfo("fr-FR"));
                        break;
                    case "ES":
                        retVal = time.track.logic.Resources.Localization.Resx.ResourceManager.GetString(pId, System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
                        break;
                }
                // GetString returns null for an unknown id, so the id itself becomes the text.
                if (retVal == null)
                {
                    retVal = pId;
                }

                foreach (System.Collections.Generic.KeyValuePair<string, string> item in _Translate)
                {
                    retVal = retVal.Replace(item.Key, item.Value);
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }
    }
}
