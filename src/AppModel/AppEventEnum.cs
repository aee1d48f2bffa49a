/*
 * Eight string constants, each its own name in square brackets, such as "[GPS]" for GPS, so tags
 * compare as plain strings.
 */
namespace CabClients.AppModel;
public static class AppEventEnum
{
    public const string LOGIN = "[LOGIN]";
    public const string GPS = "[GPS]";
    public const string MSG = "[MSG]";
    public const string MSGACK = "[MSGACK]";
    public const string STATUS = "[STATUS]";
    public const string VIEWTRIP = "[VIEWTRIP]";
    public const string ACKTRIP = "[ACKTRIP]";
    public const string CANCELTRIP = "[CANCELTRIP]";
}
