// Stand-in for Xamarin.Essentials' e-mail composer (device): the message the app hands over is recorded.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            DeviceStandIn.Emails.Add(message);
            return Task.CompletedTask;
        }
    }
}
