/*
 * Holds app-wide static state and helpers. The static properties hold shared fee, trip and user
 * logic objects plus number formats, and any code can read or replace them. EncryptString and
 * DecryptString apply AES with one shared key and IV, and GetCurToken uses EncryptString to build
 * a daily token from the stored user. HttpLogError sends that token with a message to the server,
 * and FileLogError appends the message to a local file. The remaining helpers validate email
 * addresses and numbers, check connectivity, round prices, shorten addresses and downsize images,
 * and most of them turn exceptions into a default result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Networking;
using Microsoft.VisualBasic;
using CabClients.AppLogic;
using CabClients.AppServices;

namespace CabClients.AppModel
{
    public static class Gbl
    {
        public static string LogTag = "com.ralneto.cabclient";
        /// <summary>
        /// The AES key is the UTF-8 bytes of this string. Aes accepts only 16, 24 or 32-byte keys,
        /// so a string of another byte length makes the Key assignment throw: EncryptString then
        /// throws to its caller, while DecryptString returns its input unchanged.
        /// </summary>
        public static string CryptoKey = "CRYPTO_KEY_PLACEHOLDER_32_BYTES!";
        public static AppFeesLogic FeeParams {get; set;} = new AppFeesLogic();
        public static AppTripLogic Trip { get; set; } = new AppTripLogic();
        public static AppUserLogic User { get; set; } = new AppUserLogic();
        public static int DecPre { get; set; } = 2;
        /// <summary>
        /// In these custom formats the trailing 0 forces two decimals. For example, 3.5 with
        /// FmtKmMin gives "3.50", and 1234.567 with FmtPrice gives "1,234.57". Separators follow
        /// the current culture.
        /// </summary>
        public static string FmtKmMin { get; set; } = "##0.#0";
        public static string FmtPrice { get; set; } = "###,##0.#0";

        /// <summary>
        /// The text is written through a StreamWriter (UTF-8) into a CryptoStream that encrypts
        /// into memory. The key and 16-byte IV are the same ones DecryptString builds, which lets
        /// it reverse the output.
        /// </summary>
        public static  string EncryptString(string plainInput)
        {
            byte[] IV = new byte[16]; //utilizar 16 carácteres 
            byte[] array;
            using (Aes aes = Aes.Create())
            {
                aes.Key = System.Text.Encoding.UTF8.GetBytes(CryptoKey);
                aes.IV = IV;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(plainInput);
                        }

                        // ToArray must run after the writer's using block. Disposing the writer
                        // closes the CryptoStream, which writes the final padded block.
                        // MemoryStream.ToArray still works after the stream is closed.
                        array = memoryStream.ToArray();
                    }
                }
            }

            // Base64 turns the cipher bytes into text that can be stored or sent as a form field.
            return Convert.ToBase64String(array);
        }

        /// <summary>
        /// Reverses EncryptString. Any failure, such as bad Base64, wrong padding or a bad key,
        /// returns the input unchanged, so callers cannot tell a failed decryption from text that
        /// was never encrypted.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            try 
            {
                byte[] IV = new byte[16]; //utilizar 16 carácteres 
                byte[] byteArrCipherText = Convert.FromBase64String(cipherText);

                using (Aes aes = Aes.Create())
                {
                    aes.Key = System.Text.Encoding.UTF8.GetBytes(CryptoKey);
                    aes.IV = IV;

                        ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (MemoryStream memoryStream = new MemoryStream(byteArrCipherText))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader streamReader = new StreamReader(cryptoStream))
                            {
                                return streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            } 
            
            catch (Exception  pExc)
            {
                return   cipherText;  
            }
        }

        /// <summary>
        /// When the user has a positive Id, the user is reloaded before use. The token is the
        /// encrypted form of Email;Password;DayOfYear, so on day 45 the plain text ends in ";45".
        /// The token therefore changes each day, and any exception yields an empty string.
        /// </summary>
        public static async Task<string> GetCurToken()
        {
            try
            {
                if (User.Model.Id > 0) { await User.Read();}
                return EncryptString( User.Model.Email + ";" + User.Model.Password   + ";"  + DateTime.Now.DayOfYear);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static INotificationManagerService notificationManager { get; set; }
        /// <summary>
        /// Because the method is async void, callers cannot await it or see its errors, and every
        /// exception is swallowed. It posts the Token and Message form fields to Client/LogError
        /// through HttpHelper.
        /// </summary>
        public static  async void HttpLogError(string Msg)
        {
            try 
            {
                string curToken = await GetCurToken();
                HttpContent formContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("Token", curToken),
                    new KeyValuePair<string, string>("Message", Msg)
                });
                _ = await HttpHelper.HttpPostRequest("Client/LogError", formContent);  
                _ =  await Task.Run (() => {return true;});
            }
            catch (Exception pExc) 
            {}
        }

        /// <summary>
        /// Appends one line to a log file in the app data directory. FileMode.Append creates the
        /// file if it is missing. Any failure is swallowed, and the line is then not written.
        /// </summary>
        public static  async void FileLogError(string Msg)
        {
            try 
            {
                string filePath = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, "ObtevanLog.txt");

                using (FileStream outputStream = new FileStream(filePath, FileMode.Append))
                    {
                    using (StreamWriter streamWriter = new StreamWriter(outputStream))
                    {
                    await streamWriter.WriteLineAsync(Msg);
                    _ =  await Task.Run (() => {return true;});
                    }
                }
            }
            catch (Exception pExc) 
            {}
        }

        public static bool IsValidEmail(string email)
        {
            bool pRes = false;
            try 
            {
                email = email.Trim();
                MailAddress addr = new MailAddress(email);
                if (addr.Address == email)
                {
                    pRes = true;
                }
            }
            catch (Exception) { return false; }
            return pRes;
        }

        /// <summary>
        /// Only full Internet access counts. NetworkAccess values such as ConstrainedInternet or
        /// Local give false.
        /// </summary>
        public static bool IsInternetOn()
        {
            bool pRes = false;
            try 
            {
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    pRes = true;
                }
            }
            catch (Exception) { return false; }
            return pRes;
        }

        /// <summary>
        /// The check runs on the value's ToString text through the Visual Basic IsNumeric rules. A
        /// null argument throws inside the try and returns false.
        /// </summary>
        public static bool IsNumber(object  p)
        {
            try
            {
                bool Res = false;
                if (Information.IsNumeric(p.ToString()))
                { Res = true; }
                return Res;
            }
            catch (Exception ex) 
            {  
                return false; 
            }
        }

        /// <summary>
        /// Rounds up to a whole number, then up to the next multiple of ceiling. For example,
        /// 1234.2 with a ceiling of 50 becomes 1235, then 24.7, then 25, then 1250. A ceiling of 0,
        /// or a result outside the int range, throws and is caught, so the result stays 0.
        /// </summary>
        public static decimal RoundCeiling(decimal number, int ceiling)
        {
            decimal Res = 0;
            try
            {
                number = Math.Ceiling(number);
                Res = (int)(Math.Ceiling(number / ceiling) * ceiling);
            }
            catch (Exception) {} 
            return Res;
        }

        /// <summary>
        /// The replacements run in order and are case-sensitive, so only upper-case words are
        /// shortened. For example, "CALLE 10" becomes "CL. 10". A null input throws, is caught and
        /// logged, and null is returned.
        /// </summary>
        public static string FixAddressShort(string pAdd)
        {
            string pRes = pAdd;
            try
            {
                pRes = pRes.Replace("CARRERA","KRA.").Replace("CALLE", "CL.").Replace("AVENIDA", "AV.")
                .Replace("DIAGONAL", "DIAG.").Replace("TRANSVERSAL", "TRANS.");
            }
            catch (Exception ex)
            { 
                Console.WriteLine(ex.Message);    
            }
            return pRes;
        }

        /// <summary>
        /// Downsize scales the image so its larger side fits within wh, keeping the aspect ratio,
        /// and leaves the original image undisposed. The caller receives a new stream, or null when
        /// loading or scaling fails.
        /// </summary>
        public static async Task<Stream> ResizeImage(Stream imageStream, int wh)
        {
            Stream pRes = null;
            try 
            {
                _ =  await Task.Run (() => {return true;});
                IImage image = PlatformImage.FromStream(imageStream);
                return image.Downsize(wh, false).AsStream();
            }
            catch (Exception ex)
            { 
                Console.WriteLine(ex.Message);
                return pRes;
            }
        }
    }
}
