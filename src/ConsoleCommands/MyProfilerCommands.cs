/*
 * Registers a console command group under the prefix "Profiler" with one action, "Extended", that
 * reports or sets the extended-profiling flag of the current session's update schedulers. The
 * parser turns the first argument into a nullable bool, and the action reads it: a null value only
 * reports the current flag, while a value is written to both the game and the system scheduler.
 */
using Sandbox.Game.World;
using System.Collections.Generic;
using System.Text;
using VRage.DevConsole;

namespace Medieval.ConsoleCommands
{
    [PreloadRequired]
    public class MyProfilerCommands : MyCommand
    {
        /// <summary>
        /// The static constructor adds a single instance to the console; the instance constructor
        /// has already filled m_methods by then, so "Extended" is available as soon as the instance
        /// is registered.
        /// </summary>
        static MyProfilerCommands()
        {
            MyConsole.AddCommand(new MyProfilerCommands());
        }

        public MyProfilerCommands()
        {
            m_methods.Add("Extended", new MyCommandAction
            {
                Parser = ExtendedParser,
                CallAction = UpdateExtended
            });
        }

        /// <summary>
        /// An empty argument list and a first argument that bool.TryParse rejects (for example
        /// "yes" or "1") both give Enabled null, which UpdateExtended treats as a query; arguments
        /// after the first are ignored.
        /// </summary>
        MyCommandArgs ExtendedParser(List<string> args)
        {
            if (args.Count == 0)
                return new MyExtendedArgs();

            bool value;
            if (!bool.TryParse(args[0], out value))
                return new MyExtendedArgs();

            return new MyExtendedArgs
            {
                Enabled = value
            };
        }

        StringBuilder UpdateExtended(MyCommandArgs commandArgs)
        {
            var args = commandArgs as MyExtendedArgs;

            // The query branch reports only the game scheduler's flag, even though setting the
            // flag changes both schedulers.
            if (args.Enabled == null)
                return new StringBuilder("Extended profiling set to: " + MySession.Static.GameUpdateScheduler.ExtendedProfiling + "\nYou can change this by entering: Profiler.Extended true/false");

            MySession.Static.GameUpdateScheduler.ExtendedProfiling = (bool)args.Enabled;
            MySession.Static.SystemUpdateScheduler.ExtendedProfiling = (bool)args.Enabled;

            if ((bool)args.Enabled)
                return new StringBuilder("Extended profiling enabled.");
            else
                return new StringBuilder("Extended profiling disabled.");
        }

        public override string Prefix()
        {
            return "Profiler";
        }

        private class MyExtendedArgs : MyCommandArgs
        {
            public bool? Enabled;
        }
    }
}
