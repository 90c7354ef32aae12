/*
 * A popup with a QR code for a social link, for platforms that cannot open links. Resolve opens it,
 * waits for confirm or the close button, and closes it again.
 */
using System.Threading.Tasks;

namespace Galnefen
{
  public class SocialQRView : OpenCloseView
  {
    public ToggleButton closeButton;

    public async Task Resolve()
    {
      await Open();
      await GalnefenInput.I.WaitForConfirm(closeButton);
      await Close();
    }
  }
}
