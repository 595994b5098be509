// Stand-in for the remote service client: where and as whom to sign in.
namespace WordPressSharp
{
    public class WordPressSiteConfig
    {
        public int BlogId { get; set; }

        public string BaseUrl { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
