using BGC.UI.Panels;
using UnityEngine;

/// <summary>How a window change slides: Transitioned switches without any slide.</summary>
public enum ShowPanelMode
{
    Normal,
    FROM,
    INTO,
    BACK,
    OUTOF,
    Transitioned
}

/// <summary>ON: the panel starts on screen and slides off. OFF: it starts off screen and slides on.</summary>
public enum Direction
{
    ON,
    OFF
}

/// <summary>The side of the axis a panel leaves to or comes from: Primary the negative side, Secondary the positive.</summary>
public enum Orientation
{
    Primary,
    Secondary
}

public enum Axis
{
    Horizontal,
    Vertical
}

/// <summary>
/// Slides a panel along an axis by its own size plus a gap, between its resting place and the
/// side that orientation names.
/// </summary>
public class ModePanelTranslator : ILerpAction<ModePanel>
{
    private readonly Direction direction;
    private readonly Axis axis;
    private readonly Orientation orientation;
    private readonly float gap;
    private RectTransform target;

    public ModePanelTranslator(Direction direction, Axis axis, Orientation orientation, float gap)
    {
        this.direction = direction;
        this.axis = axis;
        this.orientation = orientation;
        this.gap = gap;
    }

    public void Initialize(ModePanel panel)
    {
        target = panel.RectTransform;
    }

    public void CallAction(float t)
    {
        Vector2 size = target.rect.size;
        Vector2 offset = axis == Axis.Horizontal ? new Vector2(size.x + gap, 0f) : new Vector2(0f, size.y + gap);
        if (orientation == Orientation.Primary)
        {
            offset = -offset;
        }

        target.localPosition = offset * (direction == Direction.ON ? t : 1f - t);
    }
}
