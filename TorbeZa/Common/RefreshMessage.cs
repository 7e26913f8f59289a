/*
 * Has no members, so an instance carries meaning only through its type.
 */
namespace TorbeZa.Common
{
    public class RefreshMessage
    {
        public RefreshMessage()
        {

        }
    }
}
