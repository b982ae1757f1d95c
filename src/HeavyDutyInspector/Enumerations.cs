/*
 * Option sets for the inspector helpers: asset path forms, message kinds, named colors, alignment,
 * and box or line styles.
 */
namespace HeavyDutyInspector
{
  public enum PathOptions
  {
    RelativeToAssets,
    RelativeToResources,
    FilenameOnly
  }

  public enum CommentType
  {
    Error,
    Info,
    None,
    Warning
  }

  public enum ColorEnum
  {
    Black,
    Blue,
    Cyan,
    Gray,
    Green,
    Grey,
    Magenta,
    Red,
    White,
    Yellow
  }

  public enum Alignment
  {
    Left,
    Center,
    Right
  }

  public enum Style
  {
    Box,
    Line
  }
}
