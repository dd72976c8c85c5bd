namespace Gallatia.Imaging.Core
{
	// Reports percentCompleted (0..100); returns true to cancel. sender may be null.
	public delegate bool ProgressHandler(IUserInterface sender, float percentCompleted, ProgressData data);
}
