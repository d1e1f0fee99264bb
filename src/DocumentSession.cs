/*
 * Drives an interactive document session. On its first ProcessAsync call it parses a
 * bracket-sectioned definition into Properties, then builds the router, main view, overlay, five
 * menus and metrics from those entries. Later calls restart the current main-view step and exit
 * the overlay, and both paths end by queuing the router host, whose clicks reach
 * HandleRequestAsync. Every handler moves control by enqueuing the next item on the shared
 * OperationQueue: the session itself, a menu host, MainView or the overlay. Metrics.Sequence
 * follows whichever sequence was last handed over.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

public abstract partial class DocumentSession : IRunnable
{
    public ActionSequence MainView;
    public ConfigLoader Router;
    /// <summary>
    /// Set by the constructor, so it holds the most recently constructed session.
    /// </summary>
    public static DocumentSession Current;
    public bool AllowsEdit;
    public bool IsReady;
    ActionSequence overlay;
    public Action<object> ShowView;
    public abstract void ApplyPreset(CursorKind kind);
    public abstract Task<IDragTarget> FetchResource(string path);
    public abstract Task<string> LoadDefinitionAsync();
    public abstract SourceBase CreateSource();
    protected abstract ActionSequence CreateActionSequence();
    /// <summary>
    /// The size of the shown view, which image pages fit their picture into.
    /// </summary>
    public abstract Vector2 GetViewportSize();
    private ConfigLoader optionsMenu = new ConfigLoader();
    private ConfigLoader choiceMenu = new ConfigLoader();
    private ConfigLoader pauseMenu = new ConfigLoader();
    private ConfigLoader extraMenu = new ConfigLoader();
    private ConfigLoader pageMenu = new ConfigLoader();
    /// <summary>
    /// Cleared by the first ProcessAsync, which alone builds the views and menus; later calls reuse
    /// them.
    /// </summary>
    bool firstRun = true;
    public SortedList<string, string> Properties = new SortedList<string, string>();
    public BoundaryCalculator Metrics = new BoundaryCalculator();
    public Vector2 Pointer = new Vector2();
    /// <summary>
    /// Follows MainView's index through OnIndexChanged and is the page the first router region
    /// reopens.
    /// </summary>
    public byte CurrentPage = 1;

    public enum CursorKind
    {
        Hand,
        Default,
        Arrow,
        Busy
    }

    public DocumentSession()
    {
        Current = this;
        // Position matters: the first pause entry leaves to the session, the second resumes
        // pauseMenu.ResumeTarget.
        pauseMenu.actions = new Func<Task>[] {LeavePauseMenuAsync, ResumeTargetAsync};
    }

    public async Task ProcessAsync()
    {

        if (firstRun)
        {
            firstRun= false;
            var definition = await LoadDefinitionAsync();
            Properties = new SortedList<string, string>();
            // Empty pieces are dropped, so consecutive brackets add nothing. Each section then
            // splits on a resolved separator into key and value, so every section needs that
            // separator. Text after a second separator is dropped, and a later duplicate key
            // overwrites the earlier one.
            string[] sections = definition.Split(new[] {'['} ,StringSplitOptions.RemoveEmptyEntries);
            foreach (var section in sections)
            {
                string[] pair = section.Split(new[] {StringResolver.ResolveString(-852702128)}, StringSplitOptions.None);
                Properties[pair[0]] = pair[1];
            }
            var router = new ConfigLoader();
            router.Load(Properties[StringResolver.ResolveString(-852702166)]);
            Router = router;
            Router.Attach(CreateSource());
            Router.GetHost().Context = this;
            Router.GetHost().Names(new[] { Router.GetName() });
            // Clicks on the router host are routed to HandleRequestAsync.
            Router.GetHost().ClickHandler = new Func<Vector2, Task>(HandleRequestAsync);
            Router.GetHost().ApplyNames();

            // MainView finishes back at the session through FinalStep and reports each index
            // change to OnIndexChanged.
            this.MainView = this.CreateActionSequence();

            this.MainView.IndexChanged = new Action<int>(this.OnIndexChanged);

            this.MainView.Host = this;

            this.MainView.FinalStep = this;

            this.MainView.Source = this.Properties[StringResolver.ResolveString(-852702152)];

            this.MainView.ParseSource();

            this.overlay = this.CreateActionSequence();

            this.overlay.ShowProgress = true;

            this.overlay.Host = this;

            this.overlay.Source = this.Properties[StringResolver.ResolveString(-852702199)];

            this.overlay.ParseSource();

            this.optionsMenu.Load(this.Properties[StringResolver.ResolveString(-852702180)]);

            // The closing action is appended after whatever actions Load produced.
            this.optionsMenu.actions.Add(new Func<Task>(this.CloseOptionsAsync));

            this.optionsMenu.Attach(this.CreateSource());

            this.optionsMenu.GetHost().Context = this;

            this.choiceMenu.Load(this.Properties[StringResolver.ResolveString(-852702192)]);

            this.choiceMenu.Attach(this.CreateSource());

            this.choiceMenu.GetHost().Context = this;

            this.pauseMenu.Load(this.Properties[StringResolver.ResolveString(-852701973)]);

            this.pauseMenu.Attach(this.CreateSource());

            this.pauseMenu.GetHost().Context = this;

            this.extraMenu.Load(this.Properties[StringResolver.ResolveString(-852701965)]);

            this.extraMenu.Attach(this.CreateSource());

            this.extraMenu.GetHost().Context = this;

            this.pageMenu.Load(this.Properties[StringResolver.ResolveString(-852701995)]);

            this.pageMenu.Attach(this.CreateSource());

            this.pageMenu.GetHost().Context = this;

            // The entry is read as two lines, each parsed as an invariant-culture double from the
            // text between its first and second colon; for example, a line "a:0.5" gives 0.5. The
            // first line sets Start, the second sets End, and Position starts at End.
            using (StringReader stringReader = new StringReader(this.Properties[StringResolver.ResolveString(-852702044)]))
            {
                this.Metrics.parameters.Start = double.Parse(stringReader.ReadLine().Split(new char[]
                {
                    ':'
                })[1], CultureInfo.InvariantCulture);

                this.Metrics.parameters.End = double.Parse(stringReader.ReadLine().Split(new char[]
                {
                    ':'
                })[1], CultureInfo.InvariantCulture);

                this.Metrics.parameters.Position = this.Metrics.parameters.End;
            }

            await this.CreateRootAsync();
            
        }
        else
        {
            // Later runs keep everything built above, restart the current main-view step and exit
            // the overlay.
            this.MainView.RestartCurrent();
            await this.overlay.ExitAsync();
        }

        OperationQueue.GetInstance().EnqueueValue(Router.GetHost());
    }

    /// <summary>
    /// Hook for subclasses; the base version does nothing.
    /// </summary>
    protected virtual Task CreateRootAsync()
    {
        return TaskExtensions.CompletedTrue;
    }

    public void UpdatePointer()
    {
        // Only a Worker that is the queue's current item receives Pointer; any other item is left
        // alone.
        if (OperationQueue.GetInstance().Current is Worker)
        {
            ((Worker) OperationQueue.GetInstance().Current).SetPointer(Pointer);
        }
    }

    private void OnIndexChanged(int index)
    {
        // An index equal to Items.Count marks the session ready. The byte cast keeps only the low
        // eight bits, so index 300 stores 44.
        if (index == MainView.Items.Count)
        {
            IsReady = true;
        }

        CurrentPage = (byte) index;
    }

    /// <summary>
    /// Returns an already-completed task, as do StopAsync and FinishAsync.
    /// </summary>
    public Task StartAsync()
    {
        return TaskExtensions.CompletedTrue;
    }

    public Task StopAsync()
    {
        return TaskExtensions.CompletedTrue;
    }

    private async Task OpenPageAsync(int pageIndex, PlayMode mode)
    {
        var context = new CommandContext();
        context.Owner = this;
        context.Mode = mode;
        await MainView.ExitAsync();
        MainView.SetIndex(pageIndex);
        MainView.RestartCurrent();
        // && binds tighter than ||, so Play always runs the page directly, while Act does so only
        // for pages other than 1. Act on page 1, and any other mode such as Music, shows the
        // choice menu instead. For example, the first router region with CurrentPage 1 lands on
        // the choice menu.
        if (context.Mode == PlayMode.Play || context.Mode == PlayMode.Act && pageIndex != 1)
        {
            MainView.RepeatEnabled = AllowsEdit;
            // After the page, control passes to the pause menu, and RepeatEnabled follows
            // AllowsEdit.
            MainView.NextStep = pauseMenu.GetHost();
            this.Metrics.Sequence = this.MainView;
            OperationQueue.GetInstance().EnqueueValue(MainView);
        }
        else
        {
            // Action positions matter: the first returns to the session, the second opens the
            // overlay and the third opens the pause menu, all bound to this context.
            choiceMenu.actions = new Func<Task>[] { context.ReturnToSessionAsync, context.OpenOverlayAsync, context.OpenPauseMenuAsync };
            OperationQueue.GetInstance().EnqueueValue(choiceMenu.GetHost());
        }
    }

    public Task FinishAsync()
    {
        return TaskExtensions.CompletedTrue;
    }

    private async Task HandleRequestAsync(Vector2 request)
    {
        // Router regions are tested in order and the first one containing the point wins; a point
        // in none of them does nothing.
        if (Router.conditions[0].Contains(request))
        {
            // Setting FinalStep and the pause target before opening the page decides where the overlay
            // finishes and where resume returns.
            overlay.FinalStep = MainView;
            pauseMenu.ResumeTarget = MainView;
            await OpenPageAsync(CurrentPage, PlayMode.Act);
        }
        else if (Router.conditions[1].Contains(request))
        {
            overlay.FinalStep = this;
            pauseMenu.ResumeTarget = this;
            // Same action order as in OpenPageAsync, but bound to the session's own handlers and
            // with no page reopened.
            choiceMenu.actions = new Func<Task>[] {ReturnToSessionAsync, OpenOverlayAsync, OpenPauseMenuAsync };
            OperationQueue.GetInstance().EnqueueValue(choiceMenu.GetHost());
        }
        else if (Router.conditions[2].Contains(request))
        {
            optionsMenu.GetHost().ApplyNames();
            OperationQueue.GetInstance().EnqueueValue(optionsMenu.GetHost());
        }
        else if (Router.conditions[3].Contains(request))
        {
            overlay.FinalStep = MainView;
            pauseMenu.ResumeTarget = MainView;
            await OpenPageAsync(1, PlayMode.Music);
        }
        else if (Router.conditions[4].Contains(request))
        {
            overlay.FinalStep = MainView;
            pauseMenu.ResumeTarget = MainView;
            // Rebuilt on each open so action positions line up with the menu's conditions.
            // Position 0 closes the menu, and each later position i opens the page parsed in base
            // 10 from keys[i]. With three conditions the loop runs for i = 1 and 2, giving close,
            // the page of keys[1] and the page of keys[2].
            pageMenu.actions.Clear();
            pageMenu.actions.Add(ClosePageMenuAsync);
            var index = 0;
            while (++index < pageMenu.conditions.Count)
            {
                // page is declared inside the loop, so each lambda captures its own value rather
                // than the last one.
                var page = IntParser.ParseInt(pageMenu.keys[index], 10);
                pageMenu.actions.Add(() => OpenPageAsync(page, PlayMode.Play));
            }
            OperationQueue.GetInstance().EnqueueValue(pageMenu.GetHost());
        }
    }

    private Task ReturnToSessionAsync()
    {
        OperationQueue.GetInstance().EnqueueValue(this);
        return TaskExtensions.CompletedTrue;
    }

    private async Task OpenOverlayAsync()
    {
        await this.MainView.ExitAsync();
        // Metrics follows the overlay only after the main view has exited.
        this.Metrics.Sequence = this.overlay;
        OperationQueue.GetInstance().EnqueueValue(this.overlay);
    }

    private Task OpenPauseMenuAsync()
    {
        OperationQueue.GetInstance().EnqueueValue(this.pauseMenu.GetHost());
        return TaskExtensions.CompletedTrue;
    }

    private Task ClosePageMenuAsync()
    {
        OperationQueue.GetInstance().EnqueueValue(this);
        return TaskExtensions.CompletedTrue;
    }

    private Task CloseOptionsAsync()
    {
        OperationQueue.GetInstance().EnqueueValue(this);
        return TaskExtensions.CompletedTrue;
    }

    private Task LeavePauseMenuAsync()
    {
        OperationQueue.GetInstance().EnqueueValue(this);
        return TaskExtensions.CompletedTrue;
    }

    private Task ResumeTargetAsync()
    {
        // HandleRequestAsync sets this target to MainView or the session. Only a sequence becomes
        // Metrics.Sequence; the session is resumed without touching metrics.
        if (this.pauseMenu.ResumeTarget is ActionSequence)
        {
            this.Metrics.Sequence = (ActionSequence)this.pauseMenu.ResumeTarget;
        }

        OperationQueue.GetInstance().EnqueueValue(this.pauseMenu.ResumeTarget);
        return TaskExtensions.CompletedTrue;
    }

    private sealed partial class CommandContext
    {
        /// <summary>
        /// Owner and Mode are filled by OpenPageAsync, and the handlers below reach the session's
        /// views and menus through Owner.
        /// </summary>
        public DocumentSession Owner;
        public PlayMode Mode;
        public Func<Task> SaveHandler;
        public Func<Task> LoadHandler;
        public Func<Task> CloseHandler;

        /// <summary>
        /// Does the same as ReturnToSessionAsync, but from the choice menu's context.
        /// </summary>
        internal Task ReturnToSessionAsync()
        {
            OperationQueue.GetInstance().EnqueueValue(Owner);
            return TaskExtensions.CompletedTrue;
        }

        /// <summary>
        /// Does the same as OpenPauseMenuAsync, but from the choice menu's context.
        /// </summary>
        internal Task OpenPauseMenuAsync()
        {
            OperationQueue.GetInstance().EnqueueValue(Owner.pauseMenu.GetHost());
            return TaskExtensions.CompletedTrue;
        }

        internal async Task OpenOverlayAsync()
        {
            // Mirrors the session's OpenOverlayAsync through Owner, exiting the main view before
            // Metrics switches to the overlay.
            await Owner.MainView.ExitAsync();
            Owner.Metrics.Sequence = Owner.overlay;
            OperationQueue.GetInstance().EnqueueValue(Owner.overlay);
        }
    }
}
