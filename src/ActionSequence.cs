using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

/// <summary>
/// A page sequence. ParseSource makes one step per non-empty line of Source, its fields split by
/// ';': "board;..." through CreateBoard, "clip;..." through CreateClip, the fields after the
/// kind being the step's Names(). Entering the sequence enters its current step; a step's Finish
/// moves to the next one, and after the last the queue runs FinalStep.
/// </summary>
public abstract class ActionSequence : IRunnable
{
    public readonly List<Worker> Items = new List<Worker>();
    public string Source;
    public DocumentSession Host;
    public IRunnable FinalStep;
    public IRunnable NextStep;
    public Action<int> IndexChanged;
    public bool ShowProgress;
    public bool RepeatEnabled;
    private int index;

    public abstract Board CreateBoard();

    protected abstract ILogWriter CreateClip();

    public void ParseSource()
    {
        Items.Clear();
        index = 0;
        using (StringReader reader = new StringReader(Source))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                string[] fields = line.Split(';');
                Worker step;
                switch (fields[0])
                {
                    case "board":
                        step = CreateBoard();
                        break;
                    case "clip":
                        step = CreateClip();
                        break;
                    default:
                        throw new FormatException(line);
                }
                string[] names = new string[fields.Length - 1];
                Array.Copy(fields, 1, names, 0, names.Length);
                step.Names(names);
                step.Sequence = this;
                step.Context = Host;
                Items.Add(step);
            }
        }
    }

    /// <summary>
    /// Whether a next-step target (the pause menu) is set; the layout shows its slot then.
    /// </summary>
    public bool HasNextStep()
    {
        return NextStep != null;
    }

    public void SetIndex(int value)
    {
        index = value;
        IndexChanged?.Invoke(value);
    }

    /// <summary>
    /// Restarts the current step: it is loaded afresh when it is next entered.
    /// </summary>
    public void RestartCurrent()
    {
        if (index < Items.Count)
        {
            Items[index].Release();
        }
    }

    /// <summary>
    /// Leaves the sequence: the current step is released; the index stays.
    /// </summary>
    public Task ExitAsync()
    {
        return index < Items.Count ? Items[index].FinishAsync() : Task.CompletedTask;
    }

    /// <summary>
    /// Called by the current step when it is done: it is released, the index moves on, and the
    /// queue enters the next step, or FinalStep after the last one.
    /// </summary>
    public void Finish()
    {
        Worker step = Items[index];
        OperationQueue.GetInstance().Enqueue(step, async () =>
        {
            await step.FinishAsync();
            SetIndex(index + 1);
            OperationQueue.GetInstance().EnqueueValue(index < Items.Count ? this : FinalStep);
        });
    }

    public Task StartAsync()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Enters the current step; a sequence that has passed its last step starts again at the first.
    /// </summary>
    public Task ProcessAsync()
    {
        if (index >= Items.Count)
        {
            SetIndex(0);
        }
        OperationQueue.GetInstance().EnqueueValue(Items[index]);
        return Task.CompletedTask;
    }

    public Task StopAsync()
    {
        return Task.CompletedTask;
    }

    public Task FinishAsync()
    {
        return ExitAsync();
    }
}
