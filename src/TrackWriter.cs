/*
 * Turns a SongTrack back into the text notation that TrackReader parses. FormatItems walks the
 * items in order and recurses once per loop. A ':' length line is written whenever a note's length
 * differs from the last one written, and notes are laid out up to ten per line behind two tabs.
 * Loops appear as a count, '{', their body and '}', and a terminated track ends with '00'.
 */
using System.Collections.Generic;
using System.Text;
using Romulus;

namespace MetTune
{
    internal class TrackWriter
    {
        private const string hexByteFormat = "X2";
        private const string tab = "    ";
        /// <summary>
        /// Ten notes fill a line; the eleventh starts a new one.
        /// </summary>
        private const int maxNotesPerLine = 10;

        SongTrack _track;
        SongProperties _properties;
        StringBuilder _builder = new StringBuilder();
        bool _noiseTrack;
        int _currentNoteLength = 0;
        /// <summary>
        /// Notes on the current output line; writeLine resets it, and a non-zero value makes length
        /// and loop lines start on a fresh line first.
        /// </summary>
        int _notesOnCurrentLine;

        public static string WriteTrack(SongTrack track, SongProperties properties, bool noiseTrack)
        {
            TrackWriter writer = new TrackWriter(track, properties, noiseTrack);
            return writer.WriteToString();
        }

        private TrackWriter(SongTrack track, SongProperties properties, bool noiseTrack)
        {
            _noiseTrack = noiseTrack;
            _track = track;
            _properties = properties;
        }

        private string WriteToString()
        {
            FormatItems(_track);
            if (_track.Terminated)
            {
                write("00 // Song terminator");
                writeLine();
            }
            return _builder.ToString();
        }

        private void FormatItems(SongElement section)
        {
            // The length is forgotten at the start of each section, so the first note of every
            // loop carries its own length, which the reader requires after '{'.
            _currentNoteLength = -1;
            System.Collections.IList items;
            if(section is SongLoop)
                items = (System.Collections.IList)((SongLoop)section).Notes;
            else
                items = ((SongTrack)section).Items;
            
            for(int i = 0; i < items.Count; i++)    
            {
                SongElement item = items[i] as SongElement;
                if (item is SongNote)
                {
                    if (item.GetLength() != _currentNoteLength)
                    {
                        WriteNoteLength((byte)item.GetLength());
                    }
                    if (_notesOnCurrentLine == maxNotesPerLine)
                    {
                        writeLine();
                    }
                    if (_notesOnCurrentLine == 0)
                    {
                        writeTab();
                        writeTab();
                    }
                    else
                    {
                        write(' ');
                    }
                    WriteSongNote((SongNote)item, false);
                    _notesOnCurrentLine++;
                }
                else if (item is SongLoop)
                {
                    WriteSongLoop((SongLoop)item);
                }
            }
            // Each section closes its last note line, so '}' or the terminator starts on a new
            // line.
            writeLine();
        }

        private void WriteSongLoop(SongLoop loop)
        {
            if (_notesOnCurrentLine != 0)
                writeLine();
            write(loop.LoopCount.ToString());
            write(" { // --------------");
            writeLine();
            FormatItems(loop);
            write("} //   --------------");
            writeLine();
        }

        private void WriteSongNote(SongNote note, bool inLoop)
        {
            // Noise pitches and odd pitches have no name, so they are written in hex, e.g. pitch
            // 26 as '$1A'; even pitches use the name at half the index.
            if (_noiseTrack || ((note.PitchIndex) % 2 == 1))
            {
                write('$');
                write(note.PitchIndex.ToString(hexByteFormat));
            }
            else
                write(Program.NoteNames[note.PitchIndex / 2]);
        }

        private void WriteNoteLength(byte length)
        {
            // The length gets its own line, one tab in, as two hex digits, e.g. 16 as ':10'.
            if (_notesOnCurrentLine != 0)
                writeLine();
            writeTab();
            write(':');
            writeByte(length);
            writeLine();
            _currentNoteLength = length;
        }
        
        void writeTab()
        {
            _builder.Append(tab);
        }
        void writeLine()
        {
            _builder.AppendLine();
            _notesOnCurrentLine = 0;
        }
        void writeByte(byte b)
        {
            _builder.Append(b.ToString(hexByteFormat));
        }
        void write(string s)
        {
            _builder.Append(s);
        }
        void write(char s)
        {
            _builder.Append(s);
        }
    }
}
