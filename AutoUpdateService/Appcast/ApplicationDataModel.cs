/*
 * Describes one offered update as read from the appcast: its name, publish time, minimum OS
 * version, version, download URL, size, signature and whether to notify the user. Every member is
 * marked required and has a private setter, so values come in through deserialization. The publish
 * time travels as text and is converted to and from a DateTime with one fixed invariant-culture
 * pattern.
 */
using LanteLorLibrary.Utilities.Services;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace AutoUpdateService.Appcast
{
    [DataContract]
    public class ApplicationDataModel : IApplicationDataModel
    {
        /// <summary>
        /// A 24-hour, culture-independent pattern used both to parse and to format the publish
        /// time, so a value read in writes back out in the same shape.
        /// </summary>
        private static string TimestampFormat = "yyyy-MM-dd HH:mm:ss";

        [DataMember(Name = "name", IsRequired = true)]
        public string Name { get; private set; }

        [DataMember(Name = "datePublished", IsRequired = true)]
        public string DatePublishedString
        {
            get
            {
                return DatePublished.ToString(TimestampFormat, CultureInfo.InvariantCulture);
            }
            private set
            {
                // ParseExact throws FormatException for text that does not match the pattern
                // exactly, and that fails deserialization of the appcast.
                DatePublished = DateTime.ParseExact(value, TimestampFormat, CultureInfo.InvariantCulture);
            }
        }

        [IgnoreDataMember]
        public DateTime DatePublished { get; private set; }

        [DataMember(Name = "minimumSystemVersion", IsRequired = true)]
        public string MinimumSystemVersion { get; private set; }

        [DataMember(Name = "version", IsRequired = true)]
        public string Version { get; private set; }

        [DataMember(Name = "url", IsRequired = true)]
        public Uri Url { get; private set; }

        [DataMember(Name = "sizeInBytes", IsRequired = true)]
        public int SizeInBytes { get; private set; }

        [DataMember(Name = "windowsDsaSignature", IsRequired = true)]
        public string WindowsDsaSignature { get; private set; }

        [DataMember(Name = "notifyUser", IsRequired = true)]
        public bool NotifyUser { get; private set; }

        /// <summary>
        /// Returns the serialized form of the model, which UpdaterService writes to its log.
        /// </summary>
        public override string ToString()
        {
            SerializeService serializeService = new SerializeService();
            return serializeService.WriteObjectToString(this);
        }
    }
}
