/*
 * Five string constants whose values equal their own names, compared as plain strings.
 */
namespace CabClients.AppModel;

public static class AppClientNotisEnum
{
    public const string NONE = "NONE";
    public const string ONPICKUP = "ONPICKUP";
    public const string ONFRONT = "ONFRONT";
    public const string CANCELED = "CANCELED";
    public const string FINISH = "FINISH";
}
