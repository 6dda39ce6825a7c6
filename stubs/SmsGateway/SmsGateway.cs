// Stand-in for the SMS gateway (an outside service that can't be had here).
// Each message sent is kept as a file out/<id>.xml and each reply received as in/<id>.xml in the
// folder of the setting SmsGatewayFolder (default "Sms" beside the program), so that a person or a
// test can read what was sent and add a reply (AddReply). A message sent is delivered at once: its
// send date is the time it was handed over.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace SmsGateway
{
    public class Message
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Text { get; set; }
        public string Client { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? DateSend { get; set; }
        public DateTime? DateProcessed { get; set; }
    }

    public static class Gateway
    {
        private static readonly object Sync = new object();
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Message));
        private static string folder;

        public static string Folder
        {
            get
            {
                if (folder == null)
                {
                    string setting = ConfigurationManager.AppSettings["SmsGatewayFolder"];
                    folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(setting) ? "Sms" : setting);
                }
                return folder;
            }
            set { folder = value; }
        }

        /// <summary>
        /// Hands a message to the gateway; it is delivered at once.
        /// </summary>
        public static Message Send(string number, string text, string client)
        {
            DateTime now = DateTime.Now;
            return Add("out", new Message { Number = number, Text = text, Client = client, CreatedAt = now, DateSend = now });
        }

        /// <summary>
        /// The message sent with that id, null when there is none.
        /// </summary>
        public static Message GetSent(int id)
        {
            return Read("out").FirstOrDefault(m => m.Id == id);
        }

        public static List<Message> GetAllSent()
        {
            return Read("out");
        }

        /// <summary>
        /// The replies not yet processed, oldest first.
        /// </summary>
        public static List<Message> GetReceived()
        {
            return Read("in").Where(m => m.DateProcessed == null).ToList();
        }

        /// <summary>
        /// Stores the reply's processing date and client.
        /// </summary>
        public static void UpdateReceived(Message message)
        {
            lock (Sync)
                Write("in", message);
        }

        /// <summary>
        /// A reply from the phone number, as the gateway receives it.
        /// </summary>
        public static Message AddReply(string number, string text)
        {
            return Add("in", new Message { Number = number, Text = text, CreatedAt = DateTime.Now });
        }

        private static Message Add(string box, Message message)
        {
            lock (Sync)
            {
                List<Message> messages = Read(box);
                message.Id = messages.Count == 0 ? 1 : messages.Max(m => m.Id) + 1;
                Write(box, message);
                return message;
            }
        }

        private static void Write(string box, Message message)
        {
            string path = Path.Combine(Folder, box);
            Directory.CreateDirectory(path);
            using (StreamWriter writer = new StreamWriter(Path.Combine(path, message.Id + ".xml")))
                Serializer.Serialize(writer, message);
        }

        private static List<Message> Read(string box)
        {
            string path = Path.Combine(Folder, box);
            List<Message> messages = new List<Message>();
            if (!Directory.Exists(path))
                return messages;

            foreach (string file in Directory.GetFiles(path, "*.xml"))
                using (StreamReader reader = new StreamReader(file))
                    messages.Add((Message)Serializer.Deserialize(reader));
            return messages.OrderBy(m => m.Id).ToList();
        }
    }
}
