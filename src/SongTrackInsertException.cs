/*
 * Exception for failed track writes, with an optional ErrorCode. Constructors without a code leave
 * Unspecified, and InserterException wraps it with the track's ID when insertion fails.
 */
using System;
using System.Runtime.Serialization;

namespace MetTune
{
	internal class SongTrackInsertException : Exception
	{
		public ErrorCode Error { get; private set; }

		public SongTrackInsertException() : base("An error occurred during insertion.")
		{
		}

		public SongTrackInsertException(string message)
			: base(message)
		{
		}
		public SongTrackInsertException(string message, ErrorCode error)
			: base(message)
		{
			Error = error;
		}

		public SongTrackInsertException(string message, Exception inner)
			: base(message, inner)
		{
			Error = ErrorCode.Unspecified;
		}

		protected SongTrackInsertException(
		  SerializationInfo info,
		  StreamingContext context)
			: base(info, context)
		{
			Error = ErrorCode.Unspecified;
		}

		public enum ErrorCode
		{
			Unspecified,
			InvalidNoteLength
		}
	}
}
