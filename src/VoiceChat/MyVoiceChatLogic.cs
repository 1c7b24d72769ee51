/*
 * Declares MyVoiceChatLogic as an empty class with no members or behavior.
 */
namespace Medieval.VoiceChat
{
    public class MyVoiceChatLogic
    {
    }
}
