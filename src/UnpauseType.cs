/*
 * How a pause session ended. None is the default and means no request has been made yet.
 */
namespace Galnefen
{
  public enum UnpauseType
  {
    None,
    Resumed,
    Quit,
    Custom
  }
}
