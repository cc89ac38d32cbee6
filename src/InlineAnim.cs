/*
 * Runs a timeline of callbacks, each tied to a time window measured from a start point on a
 * GambitTimer. AddCommand registers a context, a from/to window and a callback. Each Process call
 * computes now as current_time minus biasTime minus startline and calls every enabled command with
 * the time since its from and its fraction of the window. Process neither clamps nor skips
 * commands outside their window, so callbacks get negative or above-1 fractions and must check
 * them, for instance with IsDuringAnimation.
 */
using System.Collections.Generic;
using UnityEngine;

public class InLineAnim<TContext>
{
    public delegate void Callback(TContext context, float stateTimeLapsed, float stateTimeLapsedPercent);

    public class Command
    {
        public TContext context;
        public float elapseFrom;
        public float elapseTo;
        public Callback callback;


        public bool Enabled { get; set; }

        /// <summary>
        /// Uses the same time base as Process. For example, startline 100, current_time 103.5, from
        /// 2 and to 4 give now 3.5 and a fraction of 0.75, which is true. The window includes its
        /// start and excludes its end.
        /// </summary>
        public bool IsDuringAnimation(int startline, int deadline, GambitTimer timer, float biasTime = 0)
        {
            float now = (float)(timer.current_time - biasTime - startline);

            var percentage = (now - this.elapseFrom) / (this.elapseTo - this.elapseFrom);

            return (percentage >= 0) && (percentage < 1);
        }
    }

    List<Command> commands = new List<Command>();

    /// <summary>
    /// Starts enabled; setting Enabled to false makes Process return without calling any command.
    /// </summary>
    public InLineAnim()
    {
        this.Enabled = true;
    }

    public bool Enabled
    {
        get;
        set;
    }

    public Command AddCommand(TContext context, float elapseFrom, float elapseTo, Callback callback)
    {
        // An equal from and to is refused, as Process divides by their difference.
        if (elapseTo <= elapseFrom)
        {
            Debug.LogWarning("to must > from");
            return null;
        }

        var c = new Command
        {
            context = context,
            elapseFrom = elapseFrom,
            elapseTo = elapseTo,
            callback = callback,
        };

        c.Enabled = true;

        commands.Add(c);

        return c;
    }

    public void Process(int startline, int deadline, GambitTimer timer, float biasTime = 0)
    {
        if (!this.Enabled)
        {
            return;
        }

        float now = (float)(timer.current_time - biasTime - startline);

        for (int i = 0; i < this.commands.Count; i++)
        {
            var c = this.commands[i];
            if (!c.Enabled)
            {
                continue;
            }

            // Example: with now 1, from 2 and to 4, the callback receives -1 and -0.5.
            c.callback(c.context, now - c.elapseFrom, (now - c.elapseFrom) / (c.elapseTo - c.elapseFrom));
        }
    }
}
