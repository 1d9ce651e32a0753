/*
 * Root of the appcast document. Its one required "application" member holds the offered update's
 * details.
 */
using System.Runtime.Serialization;

namespace AutoUpdateService.Appcast
{
    [DataContract]
    public class AppcastDataModel : IAppcastDataModel
    {
        [DataMember(Name = "application", IsRequired = true)]
        public ApplicationDataModel Application { get; private set; }
    }
}
