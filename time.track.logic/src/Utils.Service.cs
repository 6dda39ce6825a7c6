using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;

namespace time.track.logic
{
    /// <summary>
    /// The helpers of the service: e-mail through the SMTP server of the parameters, SMS through the
    /// SMS gateway, ping of the clocks.
    /// </summary>
    public static partial class Utils
    {
        public static string DateTimeNowToString()
        {
            return DateTimeToString(DateTime.Now);
        }

        /// <summary>
        /// Whether the host answers a ping within a second.
        /// </summary>
        public static bool PingHost(string host)
        {
            try
            {
                using (Ping ping = new Ping())
                    return ping.Send(host, 1000).Status == IPStatus.Success;
            }
            catch (Exception e)
            {
                utils.Shared.Log.Error("Error pinging " + host, e);
                return false;
            }
        }

        /// <summary>
        /// Sends an e-mail to the addresses of to (separated by ';' or ',') through the SMTP server of
        /// the parameters (SmtpServer, SmtpPort, SmtpEnableSsl, SmtpUser, SmtpPassword, EmailFrom), with
        /// the file attachPath attached when given; false when it could not be sent.
        /// </summary>
        public static bool SendEmail(Logic logic, string subject, string body, string to, string attachPath)
        {
            try
            {
                Parameters parameters = logic.Parameters;
                using (MailMessage mail = new MailMessage())
                using (SmtpClient client = new SmtpClient(parameters.SmtpServer, parameters.SmtpPort))
                {
                    foreach (string address in (to ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Where(a => a.Trim() != ""))
                        mail.To.Add(address.Trim());
                    if (mail.To.Count == 0)
                    {
                        utils.Shared.Log.Warn("E-mail '" + subject + "' not sent: no recipient");
                        return false;
                    }

                    mail.From = new MailAddress(parameters.EmailFrom);
                    mail.Subject = subject;
                    mail.Body = body;
                    mail.IsBodyHtml = true;
                    if (!string.IsNullOrEmpty(attachPath))
                        mail.Attachments.Add(new Attachment(attachPath));

                    client.EnableSsl = parameters.SmtpEnableSsl;
                    if (parameters.SmtpUser != "")
                        client.Credentials = new NetworkCredential(parameters.SmtpUser, parameters.SmtpPassword);
                    client.Send(mail);
                }
                return true;
            }
            catch (Exception e)
            {
                utils.Shared.Log.Error("Error sending e-mail '" + subject + "' to " + to, e);
                return false;
            }
        }

        /// <summary>
        /// A message handed to the SMS gateway; dateSend is set once the gateway has sent it.
        /// It stands for its gateway id where an id is taken.
        /// </summary>
        public class messageOut
        {
            public int id;
            public string number;
            public string message;
            public DateTime? dateSend;

            public static implicit operator int(messageOut messageOut)
            {
                return messageOut.id;
            }
        }

        /// <summary>
        /// A reply the SMS gateway received; dateProcessed and client are set once it is handled.
        /// </summary>
        public class messageIn
        {
            public int id;
            public string number;
            public string message;
            public DateTime? createdAt;
            public DateTime? dateProcessed;
            public string client;
        }

        /// <summary>
        /// Hands the SMS to the gateway for the client; false when the gateway refused it.
        /// </summary>
        public static bool SendSMS(string number, string message, string client, out messageOut messageSend)
        {
            messageSend = null;
            try
            {
                SmsGateway.Message sent = SmsGateway.Gateway.Send(number, message, client);
                messageSend = new messageOut { id = sent.Id, number = sent.Number, message = sent.Text, dateSend = sent.DateSend };
                return true;
            }
            catch (Exception e)
            {
                utils.Shared.Log.Error("Error sending SMS to " + number, e);
                return false;
            }
        }

        /// <summary>
        /// The gateway's state of the message sent with that id (no dateSend while not sent or unknown).
        /// </summary>
        public static messageOut GetMessageOut(int id)
        {
            SmsGateway.Message sent = SmsGateway.Gateway.GetSent(id);
            if (sent == null)
                return new messageOut { id = id };
            return new messageOut { id = sent.Id, number = sent.Number, message = sent.Text, dateSend = sent.DateSend };
        }

        /// <summary>
        /// The replies received and not yet processed.
        /// </summary>
        public static List<messageIn> GetMessagesIn()
        {
            return SmsGateway.Gateway.GetReceived().Select(m => new messageIn
            {
                id = m.Id, number = m.Number, message = m.Text, createdAt = m.CreatedAt, dateProcessed = m.DateProcessed, client = m.Client
            }).ToList();
        }

        /// <summary>
        /// Stores the reply's processing date and client at the gateway.
        /// </summary>
        public static void UpdateMessageIn(messageIn messageIn)
        {
            SmsGateway.Gateway.UpdateReceived(new SmsGateway.Message
            {
                Id = messageIn.id, Number = messageIn.number, Text = messageIn.message, CreatedAt = messageIn.createdAt ?? DateTime.Now,
                DateProcessed = messageIn.dateProcessed, Client = messageIn.client
            });
        }
    }
}
