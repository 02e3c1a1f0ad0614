using System;
using System.Threading.Tasks;
using MailService;

namespace SafeNotes.Helpers
{
    public static class EmailHelper
    {
        /// <summary>
        /// Sends the PIN to the recovery e-mail; false when it cannot be sent.
        /// </summary>
        public static async Task<bool> SendForgotPassword()
        {
            try
            {
                return await MailSender.SendAsync(Settings.Email, "Safe Notes PIN", $"Your Safe Notes PIN is {Settings.Password}");
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
