/*
 * One computer row of the list: the name and online state that the row shows, and the computer it
 * stands for.
 */
namespace TalroLin
{
    public class PC
    {
        public string Name { get; set; } = "";

        public bool Online { get; set; }

        public WordPressSharp.Models.Computer Computer { get; set; }
    }
}
