/*
 * Parses a track written in a small text notation into a SongTrack, stopping at the first error
 * and reporting its kind and 1-based line. ReadTrack builds a reader that splits the text into
 * lines; ReadTrack2 then pulls tokens one at a time from GetNextToken. Between tokens it keeps the
 * current note length and the open loop, if any, as state. Accepted input: ':' with a hex length,
 * note names, '$' with a hex pitch, '-', a decimal count followed by '{' to open a loop, '}' to
 * close it, '00' to end the song, and '//' comments to the end of a line.
 */
using System;
using Romulus;
using System.Resources;
using System.Globalization;

namespace MetTune
{
    internal class TrackReader
    {
        /// <summary>
        /// The CR LF pair is listed before its single-character parts so it splits as one break;
        /// otherwise extra empty lines would shift reported error lines.
        /// </summary>
        private static readonly string[] lineSeparators = { Environment.NewLine, "\r\n", "\r", "\n" };
        
        static readonly SongLoop SongLoopError;

        string[] _trackText;
        int _iCurrentLine;
        StringSection _currentLine;
        SongTrack _result = new SongTrack();
        /// <summary>
        /// -1 means no length is set; reset at the start and whenever a loop opens.
        /// </summary>
        int _currentNoteLength = -1;

        /// <summary>
        /// The track that is filled and returned; loops go into its items, and notes go either to
        /// it or to the open loop.
        /// </summary>
        SongTrack _track = new SongTrack();
        /// <summary>
        /// Open loop or null; only one level of loop is allowed.
        /// </summary>
        SongLoop _currentLoop = null;
        ReadTrackError _error;
        /// <summary>
        /// 1-based line of the first error, 0 if none.
        /// </summary>
        int _errorLine;
        
        

        

        public enum ReadTrackError
        {
            None,
            Invalid_or_missing_note_length,
            Invalid_hex_literal,
            Invalid_or_out_of_range_loop_count,
            Note_length_not_specified,
            Content_after_terminator,
            Unrecognized_text,
            Nested_loops_not_supported,
            Unmatched_brace
        }
        
        private TrackReader(string text)
        {
            _trackText = text.Split(lineSeparators, StringSplitOptions.None);
            _iCurrentLine = 0;
            _currentLine = _trackText.Length > 0 ? _trackText[0] : string.Empty;
        }

        /// <summary>
        /// The track built so far is returned even when an error is reported, so callers must check
        /// error before using it.
        /// </summary>
        public static SongTrack ReadTrack(string text, out ReadTrackError error, out int errorLine)
        {
            TrackReader reader = new TrackReader(text);
            reader.ReadTrack2();
            error = reader._error;
            errorLine = reader._errorLine;
            return reader._track;
        }

        private void ReadTrack2()
        {
            StringSection token = GetNextToken();
            _currentNoteLength = -1;
            // SetError does not leave the loop by itself; the while condition stops at the next
            // check.
            while(_error == ReadTrackError.None && !token.IsNullOrEmpty)
            {
                // Once '00' has been read, any further token is an error.
                if (_track.Terminated)
                {
                    SetError(ReadTrackError.Content_after_terminator); return;
                }
                
                if(token.Equals(":"))
                {
                    token = GetNextToken();
                    if (token.IsNullOrEmpty)
                    {
                        SetError(ReadTrackError.Invalid_or_missing_note_length);
                        return;
                    }
                    int iToken;
                    // The length is hexadecimal from 0 to FF, so ':10' sets 16.
                    bool valid = int.TryParse(token.ToString(), NumberStyles.HexNumber, null, out iToken);
                    if (!valid || iToken < 0 || iToken > 0xff)
                    {
                        SetError(ReadTrackError.Invalid_or_missing_note_length);
                    }
                    else
                    {
                        _currentNoteLength = iToken;
                    }
                }
                else if (token.Equals("-"))
                {
                    // "-" adds pitch 0x02 at the current length, once a length is set.
                    if (_currentNoteLength < 0)
                        SetError(ReadTrackError.Note_length_not_specified);
                    else
                        AddNote(0x02);
                }
                else if (char.IsLetter(token[0]))	// note name
                {
                    // The name index is doubled to form the pitch, so named notes always have even
                    // pitches; a length above zero is required.
                    int i = Program.GetNoteIndex(token);
                    if (i < 0)
                        SetError(ReadTrackError.Unrecognized_text);
                    else if (_currentNoteLength > 0)
                        AddNote((byte)(i * 2));
                    else
                        SetError(ReadTrackError.Note_length_not_specified);
                }
                else if (token.Equals("$"))
                {
                    token = GetNextToken();
                    if (token.IsNullOrEmpty)
                    {
                        SetError(ReadTrackError.Unrecognized_text);
                        return;
                    }
                    int iToken;
                    // The pitch is a raw hex byte and may be odd; '$1A' adds pitch 26.
                    bool valid = int.TryParse(token.ToString(), NumberStyles.HexNumber, null, out iToken);
                    if (valid && iToken >= 0 && iToken <= 0xff)
                    {
                        if (_currentNoteLength > 0)
                            AddNote((byte)iToken);
                        else
                            SetError(ReadTrackError.Note_length_not_specified);
                    }
                    else
                    {
                        SetError(ReadTrackError.Invalid_hex_literal);
                    }
                }
                else if (token.Equals("00"))
                {
                    // Checked before the digit branch, so '00' ends the song instead of being read
                    // as a loop count.
                    _track.Terminated = true;
                }
                else if (char.IsDigit(token[0]))
                {
						int iToken;
						// Loop counts are decimal, 1 to 255, and must be followed by '{'.
						bool valid = int.TryParse(token.ToString(), out iToken);
						if (valid && iToken >= 1 && iToken <= 255)
						{
								token = GetNextToken();
								if (token.IsNullOrEmpty || !token.Equals("{"))
										SetError(ReadTrackError.Unrecognized_text);
								else if (_currentLoop != null)
										SetError(ReadTrackError.Nested_loops_not_supported);
								else
								{
										_currentLoop = new SongLoop(_track);
										_currentLoop.LoopCount = (byte)iToken;
										_track.Items.Add(_currentLoop);
										// Each loop starts with no length, so its first note needs
										// its own ':' line; the writer emits one there for the
										// same reason.
										_currentNoteLength = -1;
								}
						}
						else
						{
								// An invalid count still consumes the next token, only to tell a
								// bad loop count (followed by '{') from stray text.
								if ((token = GetNextToken()).Equals("{"))
										SetError(ReadTrackError.Invalid_or_out_of_range_loop_count);
								else
										SetError(ReadTrackError.Unrecognized_text);
						}
                }
                else if(token.Equals("}"))
                {
                    // Closing only clears the open loop; the current note length carries on to the
                    // notes after it.
                    if (_currentLoop == null)
                        SetError(ReadTrackError.Unmatched_brace);
                    else
                        _currentLoop = null;
                }
                else
                {
                    SetError(ReadTrackError.Unrecognized_text);
                }
                token = GetNextToken();
            }
            // A loop still open at the end of the text has no closing brace.
            if (_error == ReadTrackError.None && _currentLoop != null)
                SetError(ReadTrackError.Unmatched_brace);
        }

        private void AddNote(byte pitchValue)
        {
            // Notes belong to the open loop if there is one, otherwise to the track itself.
            SongElement owner = _currentLoop ?? (SongElement)_track;
            SongNote note = new SongNote(owner, (byte)_currentNoteLength, pitchValue);
            if (_currentLoop == null)
                _track.Items.Add(note);
            else
                _currentLoop.Notes.Add(note);
        }

        private void SetError(ReadTrackError error)
        {
            // Refers to the line the tokenizer is on, which is the line of the most recent token.
            _errorLine = _iCurrentLine + 1;
            _error = error;
        }

        /// <summary>
        /// Returns the next token, skipping blank lines, leading whitespace and '//' comments, or
        /// Empty at the end of the text. A run of letters, digits, '#' and '_' is one token; any
        /// other character is a token by itself, so ':0A' yields ':' then '0A'.
        /// </summary>
        private StringSection GetNextToken()
        {
		
            bool retry;
            do
            {
				retry = false;
                // read more text if we're at the end of the current line
				if (_iCurrentLine == _trackText.Length)
                    return StringSection.Empty;
                // A comment is recognized at the start of the remaining text after trimming, so it
                // may also follow tokens on the same line.
                _currentLine = _currentLine.TrimLeft(); 
                if (_currentLine.Length >= 2)
                {
					if (_currentLine.Substring(0, 2).Equals("//"))
                    {
						_currentLine = StringSection.Empty;
                    }
                }
                // if we've hit the end of the line, forget it
                if (_currentLine.Length == 0)
				{
            	    // An emptied line moves on to the next one and retries; past the last line the
            	    // check at the top returns Empty.
            	    _iCurrentLine++;
					retry = true;
					if (_iCurrentLine < _trackText.Length)
                    	_currentLine = _trackText[_iCurrentLine];
				}
            }
			while(retry);
			
            char t = _currentLine[0];
            if (IsAlphanumericTokenChar(t))
            {
                // we've got a normal token (note, length, number, or label)
                int i = 1;
                for (; i < _currentLine.Length && IsAlphanumericTokenChar(_currentLine[i]); i++) ;
                StringSection token = _currentLine.Substring(0, i);
                _currentLine = _currentLine.Substring(i);
                return token;
            }
            else
            {
				StringSection token = _currentLine.Substring(0, 1);
                _currentLine = _currentLine.Substring(1);
				return token;
            }
        }

        private static bool IsAlphanumericTokenChar(char c)
        {
            // right now punctuation has to be separated, but letters and numbers don't
            return char.IsDigit(c) || char.IsLetter(c) || c == '#' || c == '_';
        }

        /// <summary>
        /// Tokenizer position stored by SavePosition and put back by RestorePosition.
        /// </summary>
        int _saved_iCurrentLine;
        StringSection _saved_currentLine;
        void SavePosition()
        {
            _saved_iCurrentLine = _iCurrentLine;
            _saved_currentLine = _currentLine;
        }
        void RestorePosition()
        {
            _iCurrentLine = _saved_iCurrentLine;
            _currentLine = _saved_currentLine;
        }
    }
}
