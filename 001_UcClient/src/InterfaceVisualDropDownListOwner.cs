/*
 * Callback letting a drop-down list tell its owner it closed.
 */
namespace UcClient
{
  public interface InterfaceVisualDropDownListOwner
  {
    void DropDownListClosed();
  }
}
