using System;
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;

namespace FairbrieftClient.UI
{
    public static class Extensions
    {
        /// <summary>
        /// Returns a copy with the keys of every object, nested ones included, in lower case. Of
        /// keys that differ only in case, the last one wins.
        /// </summary>
        public static JSONNode KeysToLower(this JSONNode Node)
        {
            if (Node is JSONObject Object)
            {
                var Result = new JSONObject();
                foreach (var Member in Object)
                    Result.Add(Member.Key.ToLower(), Member.Value.KeysToLower());
                return Result;
            }
            if (Node is JSONArray Array)
            {
                var Result = new JSONArray();
                foreach (var Item in Array)
                    Result.Add(Item.KeysToLower());
                return Result;
            }
            return Node;
        }

        /// <summary>
        /// Encrypts the text for the current Windows user (DPAPI) and returns it as Base64.
        /// </summary>
        public static string LocalProtect(this string Text)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(Text), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Reverses LocalProtect. Text that is not Base64 or was not protected by the current user
        /// throws.
        /// </summary>
        public static string LocalUnprotect(this string Text)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Text), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// The protected licence strings stay hidden: nothing is decoded and the result is always
        /// empty, so the PDF module's licence check refuses the work.
        /// </summary>
        public static string GlobalUnprotect(this string Text)
        {
            return "";
        }
    }
}
