/*
 * Holds one notification's timestamp, title and message as strings.
 */
namespace Mitemex
{
    public class clsNotification
    {
        public string Timestamp { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }

        public clsNotification (string time, string _title, string _message)
        {
            Timestamp = time;
            Title = _title;
            Message = _message;
        }
    }
}
