/*
 * Job states that cover pending address, PDF/A and mask checks, upload and settings sending, and
 * the states in which a job cannot proceed.
 */
using System.ComponentModel;

namespace FairbrieftClient.UI
{
    public enum JobState
    {
        /// <summary>
        /// The awaiting states and SettingsSent carry an empty standard Description; only the
        /// cannot and sink states have Localization.Description keys that give them display text.
        /// </summary>
        [Description("")]
        AwaitingAddressCheck,
        [Description("")]
        AwaitingPDFACheck,
        [Description("")]
        AwaitingMaskCheck,
        [Description("")]
        AwaitingUpload,
        [Localization.Description("JobStateCannotUpload")]
        CannotUpload,
        [Description("")]
        AwaitingSettingsSend,
        [Description("")]
        SettingsSent,
        [Localization.Description("JobStateCannotSendSettings")]
        CannotSendSettings,
        [Localization.Description("JobStateCheckMaskSink")]
        CheckMaskSink,
        [Localization.Description("JobStateEnvelopeSink")]
        EnvelopeSink,
        [Localization.Description("JobStateMaxSizeSink")]
        MaxSizeSink
    }
}
