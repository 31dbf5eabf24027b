/*
 * Lists four button styles: Normal, Icon, Text and IconText.
 */
namespace Brasazo.Main.View
{
    public enum ButtonType
    {
        Normal,
        Icon,
        Text,
        IconText
    }
}
