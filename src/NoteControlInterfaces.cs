/*
 * Defines the contract between track data and a track's UI: the UI creates one note control for
 * each plain, looped or repeated note, and deletes them again.
 */
namespace MetTune
{
	interface INoteControl
	{
		void PerformLayout(int position, int length);
		void UpdateNotePitch();
	}

	interface ITrackUI
	{
		INoteControl CreateNoteControl(SongNote note);
		INoteControl CreateLoopNoteControl(SongLoop loop, SongNote note);
		INoteControl CreateRepeatedNoteControl(SongLoop loop, RepeatedNote note);
		void DeleteNoteControl(INoteControl control);
		void BeginLayout();
		void EndLayout();
	}
}
