/*
 * Address check outcomes, each tagged with a description attribute that carries its display text.
 */
using System.ComponentModel;

namespace FairbrieftClient.UI
{
    public enum AddressStatus
    {
        /// <summary>
        /// None and Valid carry an empty standard Description, while every problem state uses
        /// Localization.Description with a key string.
        /// </summary>
        [Description("")]
        None,
        [Description("")]
        Valid,
        [Localization.Description("AddressStatusInvalidSender")]
        InvalidSender,
        [Localization.Description("AddressStatusInvalidRecipient")]
        InvalidRecipient,
        [Localization.Description("AddressStatusInvalid")]
        Invalid,
        [Localization.Description("AddressStatusRelocated")]
        Relocated
    }
}
