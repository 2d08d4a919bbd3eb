// Stand-in for the Windows Task Scheduler (the TaskScheduler library over its COM service, whose
// interop fragments are in 004's TaskSchedulerInterop folder), which these machines lack. It runs
// nothing: it keeps each task, its program, arguments and one trigger, as values under
// HKLM\SOFTWARE\SyriRel\Tasks\<task name>, so a schedule can be saved, read back and deleted.
// Only the members SyriRel calls. Compiled into SyriRel.exe.
using System;
using Microsoft.Win32;

namespace TaskScheduler
{
    public class ScheduledTasks
    {
        private const string tasksKey = @"SOFTWARE\SyriRel\Tasks\";

        /// <summary>
        /// Returns null when no task of that name is kept.
        /// </summary>
        public Task OpenTask(string name)
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(tasksKey + name))
            {
                if (rk == null)
                    return null;

                Task task = new Task(name);
                task.ApplicationName = (string)rk.GetValue("ApplicationName", "");
                task.Parameters = (string)rk.GetValue("Parameters", "");

                short hour = Convert.ToInt16(rk.GetValue("StartHour", 0));
                short minutes = Convert.ToInt16(rk.GetValue("StartMinute", 0));
                int day = Convert.ToInt32(rk.GetValue("Day", 0));

                switch ((string)rk.GetValue("Trigger", ""))
                {
                    case "DailyTrigger": task.Trigger = new DailyTrigger(hour, minutes); break;
                    case "WeeklyTrigger": task.Trigger = new WeeklyTrigger(hour, minutes, (DayOfWeek)day); break;
                    case "MonthlyTrigger": task.Trigger = new MonthlyTrigger(hour, minutes, day); break;
                }
                return task;
            }
        }

        /// <summary>
        /// A new task, kept only once Save is called; it then replaces any task of that name.
        /// </summary>
        public Task CreateTask(string name)
        {
            return new Task(name);
        }

        /// <summary>
        /// Does nothing when no task of that name is kept.
        /// </summary>
        public void DeleteTask(string name)
        {
            Registry.LocalMachine.DeleteSubKeyTree(tasksKey + name, false);
        }

        internal static void Save(Task task)
        {
            Registry.LocalMachine.DeleteSubKeyTree(tasksKey + task.Name, false);
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(tasksKey + task.Name))
            {
                rk.SetValue("ApplicationName", task.ApplicationName);
                rk.SetValue("Parameters", task.Parameters);
                if (task.Trigger != null)
                {
                    rk.SetValue("Trigger", task.Trigger.GetType().Name);
                    rk.SetValue("StartHour", (int)task.Trigger.StartHour);
                    rk.SetValue("StartMinute", (int)task.Trigger.StartMinute);
                    rk.SetValue("Day", task.Trigger.Day);
                }
            }
        }
    }

    public class Task
    {
        internal Task(string name)
        {
            Name = name;
            ApplicationName = "";
            Parameters = "";
        }

        public string Name { get; private set; }
        public string ApplicationName { get; set; }
        public string Parameters { get; set; }
        public Trigger Trigger { get; set; }

        public void Save()
        {
            ScheduledTasks.Save(this);
        }
    }

    /// <summary>
    /// Runs at StartHour:StartMinute; Day is the weekday or the day of the month where the kind
    /// of trigger has one, else 0.
    /// </summary>
    public abstract class Trigger
    {
        protected Trigger(short hour, short minutes, int day)
        {
            StartHour = hour;
            StartMinute = minutes;
            Day = day;
        }

        public short StartHour { get; private set; }
        public short StartMinute { get; private set; }
        internal int Day { get; private set; }
    }

    public class DailyTrigger : Trigger
    {
        public DailyTrigger(short hour, short minutes) : base(hour, minutes, 0) { }
    }

    public class WeeklyTrigger : Trigger
    {
        public WeeklyTrigger(short hour, short minutes, DayOfWeek day) : base(hour, minutes, (int)day) { }

        public DayOfWeek WeekDay { get { return (DayOfWeek)Day; } }
    }

    public class MonthlyTrigger : Trigger
    {
        public MonthlyTrigger(short hour, short minutes, int day) : base(hour, minutes, day) { }

        public int MonthDay { get { return Day; } }
    }
}
