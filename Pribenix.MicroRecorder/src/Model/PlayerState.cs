/*
 * Lists the program's mode, player state, stream state and player mode; each value is numbered by
 * its declaration order, starting from zero.
 */
namespace Pribenix.MicroRecorder.Model
{
    public enum ProgramMode
    {
        ExpertPlayer,
        ExamRecorder,
        ExamRecorderStreamOnly,
        FailedState,
    }

    public enum PlayerState
    {
        Stopped,
        Playing,
        Recording,
        Paused,
    }

    public enum StreamState
    {
        None,
        Recording,
        Stopped,
        Failed
    }

    public enum PlayerMode
    {
        Player,
        Recorder
    }
}
