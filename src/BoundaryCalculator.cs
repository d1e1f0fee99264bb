using System;
using System.Drawing;

public sealed class BoundaryCalculator
{
    public ActionSequence Sequence;
    public Double Scale;
    public Parameters parameters = new Parameters();
    public DoubleRect firstSplit = new DoubleRect();
    public DoubleRect result = new DoubleRect();
    public DoubleRect secondSplit = new DoubleRect();
    public DoubleRect thirdSplit = new DoubleRect();
    public DoubleRect fourthSplit = new DoubleRect();
    public DoubleRect fifthSplit = new DoubleRect();
    public DoubleRect sixthSplit = new DoubleRect();
    public DoubleRect seventhSplit = new DoubleRect();
    public DoubleRect eighthSplit = new DoubleRect();
    /// <summary>
    /// Lays out an outer area, a left and a right side panel, square slots inside each panel, and a
    /// result rectangle centred in the middle strip.
    /// </summary>
    public void Compute()
    {
        // Makes the middle strip's aspect equal MiddleAspect, since its width is area width × (1 − 2
        // × Coefficient). E.g. 4/3 ÷ 0.7414 ≈ 1.798. Coefficient must stay below 0.5, or Scale
        // becomes infinite or negative.
        Scale = parameters.MiddleAspect / (1 - 2 * parameters.Coefficient);
        DoubleRect area = new DoubleRect();
        // Wider target: use full width and centre vertically. E.g. Base 1920×1080 gives
        // 1920×1067.6 at Y 6.2, side panels 248.3 wide, middle 1423.5 wide.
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
        firstSplit.First = area.First;
        firstSplit.Second.X = area.Second.X * parameters.Coefficient;
        firstSplit.Second.Y = area.Second.Y;

        DoubleRect middle = new DoubleRect();
        middle.First.X = firstSplit.First.X + firstSplit.Second.X;
        middle.First.Y = area.First.Y;
        middle.Second.X = area.Second.X - 2 * firstSplit.Second.X;
        middle.Second.Y = area.Second.Y;

        secondSplit.First.X = middle.First.X + middle.Second.X;
        secondSplit.First.Y = area.First.Y;
        secondSplit.Second.X = firstSplit.Second.X;
        secondSplit.Second.Y = area.Second.Y;

        fourthSplit.First.X = firstSplit.First.X;
        // Square slot at the bottom of the left panel, its side equal to the panel width.
        fourthSplit.First.Y = firstSplit.First.Y + firstSplit.Second.Y - firstSplit.Second.X;
        if (Sequence.ShowProgress)
        {
            // Hidden slots get zero size but keep their position.
            fourthSplit.Second = new Vector2();
        }
        else
        {
            fourthSplit.Second.X = firstSplit.Second.X;
            fourthSplit.Second.Y = firstSplit.Second.X;
        }

        fifthSplit.First.X = firstSplit.First.X;
        // Square slot at the top of the left panel. It is always sized.
        fifthSplit.First.Y = firstSplit.First.Y;
        fifthSplit.Second.X = firstSplit.Second.X;
        fifthSplit.Second.Y = firstSplit.Second.X;

        seventhSplit.First.X = firstSplit.First.X;
        if (Sequence.ShowProgress)
        {
            seventhSplit.Second = new Vector2();
        }
        else
        {
            seventhSplit.Second.X = firstSplit.Second.X;
            seventhSplit.Second.Y = firstSplit.Second.X;
        }
        // Must follow the size assignment: centres vertically using the slot's own height, so a
        // zero-size slot sits at the panel's midpoint.
        seventhSplit.First.Y = firstSplit.First.Y + (firstSplit.Second.Y - seventhSplit.Second.Y) / 2;

        thirdSplit.First.X = secondSplit.First.X;
        // The right panel mirrors the left: bottom square only when RepeatEnabled, top square only
        // when HasNextStep, centred square hidden by ShowProgress.
        thirdSplit.First.Y = secondSplit.First.Y + secondSplit.Second.Y - secondSplit.Second.X;
        if (Sequence.RepeatEnabled)
        {
            thirdSplit.Second.X = secondSplit.Second.X;
            thirdSplit.Second.Y = secondSplit.Second.X;
        }
        else
        {
            thirdSplit.Second = new Vector2();
        }

        sixthSplit.First.X = secondSplit.First.X;
        sixthSplit.First.Y = secondSplit.First.Y;
        if (Sequence.HasNextStep())
        {
            sixthSplit.Second.X = secondSplit.Second.X;
            sixthSplit.Second.Y = secondSplit.Second.X;
        }
        else
        {
            sixthSplit.Second = new Vector2();
        }

        eighthSplit.First.X = secondSplit.First.X;
        if (Sequence.ShowProgress)
        {
            eighthSplit.Second = new Vector2();
        }
        else
        {
            eighthSplit.Second.X = secondSplit.Second.X;
            eighthSplit.Second.Y = secondSplit.Second.X;
        }
        eighthSplit.First.Y = secondSplit.First.Y + (secondSplit.Second.Y - eighthSplit.Second.Y) / 2;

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
    /// Valid only after Compute. Splits result into grid.Width × grid.Height cells and returns the
    /// navigator's cell. E.g. a width of 1423.5 over 4 columns puts column 2 at First.X + 711.8.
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
