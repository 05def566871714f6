/*
 * Cursor shapes, including black-stone, white-stone, clear-stone and forbidden pointers.
 */
namespace BelsaVo
{
    public enum CursorType { Default, Hand, 黑子, 白子, 清除棋子, 禁止 }
}
