/*
 * Value-equal record of a group's name, color, position, mixer slot and visibility, plus the
 * default look for a new group.
 */
namespace Daltetia.Groups.Core;

/// <summary>グループの見た目とミキサー上の配置(GroupSettings 相当)。リモート保持の対象であり Projector が読む。</summary>
public sealed record GroupPresentation(
    string Name,
    string Color,
    double X,
    double Y,
    int MixerPosition,
    bool IsVisible)
{
    /// <summary>名前の最大文字数。</summary>
    public const int MaxNameLength = 25;

    /// <summary>既定色の一覧。グループ番号に応じて順に割り当てる。</summary>
    private static readonly string[] DefaultColors =
    {
        "#FFE53935", "#FF8E24AA", "#FF3949AB", "#FF039BE5", "#FF00897B", "#FF7CB342",
        "#FFFDD835", "#FFFB8C00", "#FF6D4C41", "#FF546E7A", "#FFD81B60", "#FF00ACC1",
    };

    /// <summary>
    /// The color index is (id - 1) mod 12, so id 1 gets the first color and id 13 wraps back to it;
    /// new groups start hidden at mixer position -1.
    /// </summary>
    public static GroupPresentation DefaultFor(GroupId id) =>
        new($"Group {id.Value}", DefaultColors[(id.Value - 1) % DefaultColors.Length],
            X: 0, Y: 0, MixerPosition: -1, IsVisible: false);
}
