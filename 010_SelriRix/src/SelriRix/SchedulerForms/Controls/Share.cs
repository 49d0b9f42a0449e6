using SelriRix.Share;
using SelriRix.Share.Commands;

namespace SelriRix.SchedulerForms.Controls
{
    /// <summary>
    /// Has no members in this file.
    /// </summary>
    class Share
    {
    }
}
