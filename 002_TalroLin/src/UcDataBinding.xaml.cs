/*
 * The computer list that MainAccess shows: one node a group, holding its computers' rows. The
 * constructors choose the rows: every computer, those whose name holds a text, those online or
 * offline, or both filters. Computers without one of the listed groups fall into the group with
 * id "0". Double-clicking a row opens that computer's details; the Access button of an online
 * computer starts the join flow by running this program with the computer's join link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using WordPressSharp.Models;

namespace TalroLin
{
    public partial class UcDataBinding
    {
        private const string DefaultGroupId = "0";

        /// <summary>
        /// Mode 1 shows every computer; mode 2 those whose name contains the text, ignoring case.
        /// </summary>
        public UcDataBinding(LoginArgs args, int mode, string text) : this(args, mode == 2 ? text : null, null)
        {
        }

        public UcDataBinding(LoginArgs args, bool online) : this(args, null, online)
        {
        }

        /// <summary>
        /// Mode 3: the name contains the text and the computer is online, or offline.
        /// </summary>
        public UcDataBinding(LoginArgs args, int mode, string text, bool online) : this(args, text, online)
        {
        }

        private UcDataBinding(LoginArgs args, string search, bool? online)
        {
            InitializeComponent();
            TvMain.ItemsSource = Groups(args, search, online);
        }

        private static List<ComputerData> Groups(LoginArgs args, string search, bool? online)
        {
            var groups = args.GroupList ?? new Group[0];
            var computers = (args.ComputerList ?? new Computer[0]).Where(c =>
                (online == null || c.Online == online) &&
                (string.IsNullOrEmpty(search) ||
                 (c.ComputerName ?? "").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0))
                .ToLookup(c => groups.Any(g => g.groupID == c.GroupId) ? c.GroupId : DefaultGroupId);
            var nodes = new List<ComputerData>();
            foreach (var group in groups)
            {
                var node = new ComputerData { Name = group.groupName };
                foreach (var computer in computers[group.groupID])
                    node.Computers.Add(new PC { Name = computer.ComputerName, Online = computer.Online, Computer = computer });
                if (node.Computers.Count > 0) nodes.Add(node);
            }
            return nodes;
        }

        private void TvMain_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(TvMain.SelectedItem is PC pc)) return;
            var info = new ComputerInfo();
            info.Load(pc.Computer);
            info.SetAuth(pc.Computer.JoinAuth, pc.Computer.JoinHash);
            info.Show();
        }

        private void Access_Click(object sender, RoutedEventArgs e)
        {
            if (!((sender as FrameworkElement)?.DataContext is PC pc)) return;
            var computer = pc.Computer;
            var link = "lannofen://" + computer.Jid + "&joinauth=" + computer.JoinAuth + "&joinhash=" +
                       computer.JoinHash + "&compname=" + Uri.EscapeDataString(computer.ComputerName);
            Process.Start(Assembly.GetEntryAssembly().Location, AppHelper.EncodeParameterArgument(link));
        }
    }
}
