/*
 * Plain holder for one push message: id, title, text, link and a show flag.
 */
namespace AlriRo
{
    public class PushData
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Url { get; set; }
        public bool ShowMessage { get; set; }

    }
}
