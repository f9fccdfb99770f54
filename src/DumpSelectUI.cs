/*
 * Drives a checkbox tree in which the user picks which songs, and which of each song's five parts,
 * to dump, plus three shared tables, and converts between that tree and a DumpSelection.
 * PopulateTreeView must run once before SetSelection or GetSelection, because those index the
 * sixteen SongSelectUI objects it creates and the three table nodes it adds after them. The tree's
 * AfterCheck event is routed to the owning SongSelectUI. That object checks a song node when any
 * of its children is checked and pushes a song node's own change down to all five children. A
 * per-song flag stops those cascades from feeding back on themselves.
 */
namespace MetTune {
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    class DumpSelectUI {
        /// <summary>
        /// Sixteen song slots, indices 0x0 to 0xF; only the first twelve have names in
        /// SongSelectUI.SongNames.
        /// </summary>
        const int maxSongCount = 0x10;

        TreeView _view;

        TreeNode _noteDataNode;
        TreeNode _noteLengthDataNode;
        TreeNode _volumeTableNode;

        /// <summary>
        /// Filled by PopulateTreeView in index order, so _songs[i].Index equals i, which
        /// SetSelection and GetSelection depend on.
        /// </summary>
        List<SongSelectUI> _songs = new List<SongSelectUI>();

        public DumpSelectUI(TreeView view) {
            _view = view;

            // Every check change in the tree, whether made by the user or by code, reaches
            // View_AfterCheck.
            _view.AfterCheck += new TreeViewEventHandler(View_AfterCheck);

        }

        public TreeView TreeView {
            get { return _view; }
        }

        public void PopulateTreeView() {
            // A non-empty tree is taken as already populated; a second run would otherwise add
            // another sixteen songs and table nodes.
            if (_view.Nodes.Count != 0)
                throw new InvalidOperationException("Attempted to call PopulateTreeView more than once.");

            for (int i = 0; i < maxSongCount; i++) {
                SongSelectUI ssui = new SongSelectUI(this, i);
                _songs.Add(ssui);
                // Each song adds its own top-level node, so the song nodes come before the three
                // table nodes.
                ssui.PopulateTreeView();
            }

            _noteDataNode = new TreeNode("Note Table");
            _view.Nodes.Add(_noteDataNode);
            _noteLengthDataNode = new TreeNode("Note Length Table");
            _view.Nodes.Add(_noteLengthDataNode);
            _volumeTableNode = new TreeNode("Volume Table");
            _view.Nodes.Add(_volumeTableNode);
        }

        void View_AfterCheck(object sender, TreeViewEventArgs e) {
            // The table nodes carry no Tag, so their check changes need no cascading and are read
            // directly by GetSelection.
            if (e.Node.Tag == null)
                return;

            bool parentChanged = false;
            SongSelectUI ssui = e.Node.Tag as SongSelectUI;
            // Song nodes are tagged with their SongSelectUI, while child nodes carry SongTrackTag
            // or SongPropertiesTag, so the cast fails and the owner is found through the parent.
            if (ssui == null && e.Node.Parent != null) {
                parentChanged = true;
                ssui = e.Node.Parent.Tag as SongSelectUI;
            }

            if (ssui != null) {
                // A child change recomputes the song node; a change to the song node overwrites
                // all of its children.
                if (parentChanged)
                    ssui.OnChildCheckChanged();
                else
                    ssui.OnCheckChanged();
            }
        }

        /// <summary>
        /// Every song is cleared first, then each listed song's flags are applied by its Index,
        /// which must be 0 to 15 or the list lookup throws. A song listed twice ends with the flags
        /// of its last entry.
        /// </summary>
        public void SetSelection(DumpSelection selection) {

            for (int i = 0; i < maxSongCount; i++) {
                // Clearing relies on the AfterCheck cascade: unchecking the song node leads
                // OnCheckChanged to uncheck its children as well.
                _songs[i].ClearState();
            }

            for (int i = 0; i < selection.Songs.Count; i++) {
                SongDumpSelection song = selection.Songs[i];
                _songs[song.Index].SetState(song);
            }

            _noteDataNode.Checked = selection.NoteTable;
            _noteLengthDataNode.Checked = selection.NoteLengthTable;
            _volumeTableNode.Checked = selection.VolumeTable;
        }

        /// <summary>
        /// Rebuilds selection.Songs from scratch in index order and adds only songs with at least
        /// one part checked. For example, a song with only Noise checked is added with Noise true
        /// and the other four flags false.
        /// </summary>
        public void GetSelection(DumpSelection selection) {
            selection.Songs.Clear();

            for (int i = 0; i < maxSongCount; i++) {
                SongDumpSelection song = new SongDumpSelection(i);
                // GetState overwrites all five flags, so the constructor's all-true defaults never
                // survive.
                _songs[song.Index].GetState(song);

                if (song.Noise || song.Properties || song.Square1 || song.Square2 || song.Triangle)
                    selection.Songs.Add(song);
            }

            selection.NoteTable = _noteDataNode.Checked;
            selection.NoteLengthTable = _noteLengthDataNode.Checked;
            selection.VolumeTable = _volumeTableNode.Checked;

        }
    }

    /// <summary>
    /// Owns one song's node and its five child nodes, and keeps their check states consistent with
    /// each other.
    /// </summary>
    class SongSelectUI {

        /// <summary>
        /// Marker objects compared by reference; only their identity matters, telling a track child
        /// apart from the properties child.
        /// </summary>
        public static readonly object SongTrackTag = new object();
        public static readonly object SongPropertiesTag = new object();

        internal static string[] SongNames = new string[] { 
            "Mother Brain", "Escape", "Norfair", "Kraid", 
            "Item room", "Ridley", "Ending", "Title", 
            "Intro", "Item get", "Brinstar", "Tourian"
        };
        
        TreeNode _sq1Node;
        TreeNode _sq2Node;
        TreeNode _triangleNode;
        TreeNode _noiseNode;
        TreeNode _propertiesNode;

        /// <summary>
        /// Set while this object changes check states itself, so the AfterCheck events those
        /// changes raise return early instead of recursing.
        /// </summary>
        bool updatingUI;

        public int Index { get; private set; }
        public DumpSelectUI Owner { get; private set; }
        public TreeNode Node { get; private set; }

        public SongSelectUI(DumpSelectUI owner, int index) {
            if (owner == null)
                throw new ArgumentNullException("owner");

            this.Index = index;
            this.Owner = owner;
        }

        public void PopulateTreeView() {
            if (this.Node != null)
                throw new InvalidOperationException("Attempted to call PopulateTreeView more than once.");

            string songName = string.Empty;
            // Songs past the name list get no suffix: index 10 gives "Song A - Brinstar", while
            // index 13 gives "Song D".
            if (Index < SongNames.Length && Index >= 0)
                songName = " - " + SongNames[Index];

            Node = new TreeNode("Song " + this.Index.ToString("X") + songName);
            // This Tag is how View_AfterCheck finds this object, either from the song node
            // directly or from a child through Parent.
            Node.Tag = this;

            Node.Nodes.Add(_sq1Node = new TreeNode("Square 1"));
            Node.Nodes.Add(_sq2Node = new TreeNode("Square 2"));
            Node.Nodes.Add(_triangleNode = new TreeNode("Triangle"));
            Node.Nodes.Add(_noiseNode = new TreeNode("Noise"));
            Node.Nodes.Add(_propertiesNode = new TreeNode("Properties"));

            _sq1Node.Tag = 
                _sq2Node.Tag =
                _triangleNode.Tag = 
                _noiseNode.Tag = SongTrackTag;

            _propertiesNode.Tag = SongPropertiesTag;

            Owner.TreeView.Nodes.Add(Node);
        }

        internal void OnChildCheckChanged() {
            if (updatingUI) return;

            try {
                updatingUI = true;
                // The song node is checked if any child is, so unchecking the last checked child
                // unchecks the song.
                this.Node.Checked = 
                    _sq1Node.Checked ||
                    _sq2Node.Checked ||
                    _triangleNode.Checked ||
                    _noiseNode.Checked ||
                    _propertiesNode.Checked;
            }
            finally {
                updatingUI = false;
            }
        }

        internal void OnCheckChanged() {
            if (updatingUI) return;

            try {
                updatingUI = true;
                // Copies the song node's state to all five children; their AfterCheck events reach
                // OnChildCheckChanged, which returns early because updatingUI is set.
                _sq1Node.Checked =
                    _sq2Node.Checked =
                    _triangleNode.Checked =
                    _noiseNode.Checked =
                    _propertiesNode.Checked = Node.Checked;
            }
            finally { 
                updatingUI = false;
            }

        }

        internal void SetState(SongDumpSelection song) {
            if (updatingUI) return;

            try {
                updatingUI = true;

                // The song node and then the children are set under the guard, so neither step
                // cascades and the children end with exactly the flags in song.
                this.Node.Checked =
                    song.Noise | song.Properties | song.Square1 | song.Square2 | song.Triangle;

                _sq1Node.Checked = song.Square1;
                _sq2Node.Checked = song.Square2;
                _triangleNode.Checked = song.Triangle;
                _noiseNode.Checked = song.Noise;
                _propertiesNode.Checked = song.Properties;
            }
            finally {
                updatingUI = false;
            }
        }

        /// <summary>
        /// Reads only the five child nodes; the song node's own check state is not consulted.
        /// </summary>
        internal void GetState(SongDumpSelection song) {
            song.Square1 = _sq1Node.Checked;
            song.Square2 = _sq2Node.Checked;
            song.Triangle = _triangleNode.Checked;
            song.Noise = _noiseNode.Checked;
            song.Properties = _propertiesNode.Checked;
        }

        internal void ClearState() {
            // With updatingUI clear, this change goes through View_AfterCheck to OnCheckChanged,
            // which unchecks the children too.
            this.Node.Checked = false;
        }
    }
}
