namespace FairbrieftClient.TextToolbox.Library
{
    using Alvavex.Wrappers;
    using System;

    public static class TextToolboxUtils
    {
        /// <summary>
        /// Tests both address texts in one text toolbox job. Item1 tells whether the sender is an
        /// address and Item2 whether the recipient is. A failed job throws.
        /// </summary>
        public static Tuple<bool, bool> TestSenderRecipient(string Sender, string Recipient)
        {
            using (var Job = new TextToolboxJob())
            {
                Job.SetProperty(TextToolboxProperty.TestRecipientSender, "1");
                Job.SetProperty(TextToolboxProperty.TestSender, Sender);
                Job.SetProperty(TextToolboxProperty.TestRecipient, Recipient);
                Job.Execute();
                return new Tuple<bool, bool>(Job.GetProperty(TextToolboxProperty.TestSender, TextToolboxProperty.Output) == "1",
                    Job.GetProperty(TextToolboxProperty.TestRecipient, TextToolboxProperty.Output) == "1");
            }
        }
    }
}
