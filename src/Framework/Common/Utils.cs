namespace GALREVAN.Framework.Common
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using Newtonsoft.Json;

    public static class Utils
    {
        /// <summary>The same text always gives the same Guid.</summary>
        public static Guid GenerateGuidFromString(string text)
            => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text)));

        /// <summary>Copies the members that source and destination share by name.</summary>
        public static TDest AutoMap<TSource, TDest>(this TSource source)
            => JsonConvert.DeserializeObject<TDest>(JsonConvert.SerializeObject(source));
    }
}
