/*
 * Groups a status flag, a category number and a name with a collection of PC items.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace TalroLin
{
    public class ComputerData
    {
        public ComputerData()
        {
        }

        public bool Status { get; set; }

        public int Category { get; set; }

        public string Name { get; set; } = "";


        private ObservableCollection<PC> _computers;

        public ObservableCollection<PC> Computers
        {
            // Created on first read, so the getter never returns null; after null is set, the next
            // read makes a new empty collection.
            get => _computers ?? (_computers = new ObservableCollection<PC>());
            set => _computers = value;
        }


    }
}
