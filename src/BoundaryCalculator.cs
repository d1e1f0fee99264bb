/*
 * Lays out a screen inside a base size: an outer area is fitted to Scale's aspect and split into a
 * left panel, a middle strip and a right panel of equal side widths. Square slots are cut from the
 * side panels, and the result box is fitted into the middle. Each DoubleRect keeps its origin in
 * First and its size in Second. Compute reads Sequence's flags, so Sequence must be set first.
 * Project reads result, so Compute must run before Project.
 */
using System;
using System.Drawing;

public sealed class BoundaryCalculator
{
    public ActionSequence Sequence;
    public Double Scale;
    public Parameters parameters = new Parameters();
    public DoubleRect leftPanel = new DoubleRect();
    public DoubleRect result = new DoubleRect();
    public DoubleRect rightPanel = new DoubleRect();
    public DoubleRect rightBottomSlot = new DoubleRect();
    public DoubleRect leftBottomSlot = new DoubleRect();
    public DoubleRect leftTopSlot = new DoubleRect();
    public DoubleRect rightTopSlot = new DoubleRect();
    public DoubleRect leftMiddleSlot = new DoubleRect();
    public DoubleRect rightMiddleSlot = new DoubleRect();
    public void Compute()
    {
        // Makes the middle strip's aspect equal MiddleAspect, since its width is area width × (1 − 2
        // × Coefficient). E.g. 4/3 ÷ 0.7414 ≈ 1.798. Coefficient must stay below 0.5, or Scale
        // becomes infinite or negative.
        Scale = parameters.MiddleAspect / (1 - 2 * parameters.Coefficient);
        DoubleRect area = new DoubleRect();
        // A wider Scale than Base means the area takes the full base width and is centred
        // vertically; otherwise it takes the full height and is centred horizontally. Only one
        // coordinate of First is set; the other keeps its constructed value. E.g. Base 1920×1080
        // (ratio ≈1.778) with Scale ≈1.798 gives 1920×≈1068 and First.Y ≈6.
        if (Scale > parameters.Base.Ratio())
        {
            area.Second.X = parameters.Base.X;
            area.Second.Y = parameters.Base.X / Scale;
            area.First.Y = (parameters.Base.Y - area.Second.Y) / 2;
        }
        else
        {
            area.Second.X = parameters.Base.Y * Scale;
            area.Second.Y = parameters.Base.Y;
            area.First.X = (parameters.Base.X - area.Second.X) / 2;
        }
        leftPanel.First = area.First;
        // Each side panel is Coefficient of the area width, e.g. 1920 × 0.1293 ≈ 248.3.
        leftPanel.Second.X = area.Second.X * parameters.Coefficient;
        leftPanel.Second.Y = area.Second.Y;

        DoubleRect middle = new DoubleRect();
        middle.First.X = leftPanel.First.X + leftPanel.Second.X;
        middle.First.Y = area.First.Y;
        // The middle is the width left after both panels, which equals area width × (1 − 2 ×
        // Coefficient).
        middle.Second.X = area.Second.X - 2 * leftPanel.Second.X;
        middle.Second.Y = area.Second.Y;

        rightPanel.First.X = middle.First.X + middle.Second.X;
        rightPanel.First.Y = area.First.Y;
        rightPanel.Second.X = leftPanel.Second.X;
        rightPanel.Second.Y = area.Second.Y;

        leftBottomSlot.First.X = leftPanel.First.X;
        // The bottom slot is a square with the panel's width as its side, placed so that its lower
        // edge meets the panel's lower edge.
        leftBottomSlot.First.Y = leftPanel.First.Y + leftPanel.Second.Y - leftPanel.Second.X;
        // When ShowProgress is set, the left bottom slot and both middle slots get a zero size, so
        // they take no room.
        if (Sequence.ShowProgress)
        {
            leftBottomSlot.Second = new Vector2();
        }
        else
        {
            leftBottomSlot.Second.X = leftPanel.Second.X;
            leftBottomSlot.Second.Y = leftPanel.Second.X;
        }

        leftTopSlot.First.X = leftPanel.First.X;
        leftTopSlot.First.Y = leftPanel.First.Y;
        leftTopSlot.Second.X = leftPanel.Second.X;
        leftTopSlot.Second.Y = leftPanel.Second.X;

        leftMiddleSlot.First.X = leftPanel.First.X;
        if (Sequence.ShowProgress)
        {
            leftMiddleSlot.Second = new Vector2();
        }
        else
        {
            leftMiddleSlot.Second.X = leftPanel.Second.X;
            leftMiddleSlot.Second.Y = leftPanel.Second.X;
        }
        // The origin is computed after the size, so a zero-size slot sits at the panel's vertical
        // midpoint.
        leftMiddleSlot.First.Y = leftPanel.First.Y + (leftPanel.Second.Y - leftMiddleSlot.Second.Y) / 2;

        rightBottomSlot.First.X = rightPanel.First.X;
        rightBottomSlot.First.Y = rightPanel.First.Y + rightPanel.Second.Y - rightPanel.Second.X;
        // The right bottom slot is only sized when RepeatEnabled is set, and the right top slot
        // only when HasNextStep returns true.
        if (Sequence.RepeatEnabled)
        {
            rightBottomSlot.Second.X = rightPanel.Second.X;
            rightBottomSlot.Second.Y = rightPanel.Second.X;
        }
        else
        {
            rightBottomSlot.Second = new Vector2();
        }

        rightTopSlot.First.X = rightPanel.First.X;
        rightTopSlot.First.Y = rightPanel.First.Y;
        if (Sequence.HasNextStep())
        {
            rightTopSlot.Second.X = rightPanel.Second.X;
            rightTopSlot.Second.Y = rightPanel.Second.X;
        }
        else
        {
            rightTopSlot.Second = new Vector2();
        }

        rightMiddleSlot.First.X = rightPanel.First.X;
        if (Sequence.ShowProgress)
        {
            rightMiddleSlot.Second = new Vector2();
        }
        else
        {
            rightMiddleSlot.Second.X = rightPanel.Second.X;
            rightMiddleSlot.Second.Y = rightPanel.Second.X;
        }
        rightMiddleSlot.First.Y = rightPanel.First.Y + (rightPanel.Second.Y - rightMiddleSlot.Second.Y) / 2;

        // With the default ResultAspect equal to MiddleAspect, the middle's ratio matches ResultAspect up to
        // rounding and result fills the middle. Otherwise it is fitted by width or height and
        // centred.
        if (parameters.ResultAspect > middle.Second.Ratio())
        {
            result.Second.X = middle.Second.X;
            result.Second.Y = middle.Second.X / parameters.ResultAspect;
            result.First.X = middle.First.X;
            result.First.Y = middle.First.Y + (middle.Second.Y - result.Second.Y) / 2;
            return;
        }
        result.Second.X = middle.Second.Y * parameters.ResultAspect;
        result.Second.Y = middle.Second.Y;
        result.First.X = middle.First.X + (middle.Second.X - result.Second.X) / 2;
        result.First.Y = middle.First.Y;
    }
    /// <summary>
    /// Splits result into grid.Width × grid.Height equal cells and returns the cell at the
    /// navigator's current position. E.g. a result width of 1000 on a grid 4 wide gives cells 250
    /// wide, and cell.X 2 starts 500 from result.First.X.
    /// </summary>
    public DoubleRect Project(TileNavigator navigator)
    {
        Vector2 size = new Vector2();
        size.X = result.Second.X / navigator.grid.Width;
        size.Y = result.Second.Y / navigator.grid.Height;
        Point cell = navigator.GetCell();
        DoubleRect projection = new DoubleRect();
        projection.First = new Vector2 { X = result.First.X + size.X * cell.X, Y = result.First.Y + size.Y * cell.Y };
        projection.Second = size;
        return projection;
    }

    public sealed class Parameters
    {
        public Vector2 Base = new Vector2();
        public Double Coefficient = 0.1293;
        public Double MiddleAspect = (double) 4 / 3;
        public Double ResultAspect = (double) 4 / 3;
        public Double Start;
        public Double End;
        public Double Position;
    }
}
