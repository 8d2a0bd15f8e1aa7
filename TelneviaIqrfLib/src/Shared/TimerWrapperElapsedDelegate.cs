/*
 * Callback taking the timer's event args, whose Pause flag the FRC manager checks to stop a batch.
 */
namespace Telnevia.Iqrf.Lib.Shared
{
	internal delegate void TimerWrapperElapsedDelegate(TimerWrapperEventArgs timerWrapperEventArgs);
}
