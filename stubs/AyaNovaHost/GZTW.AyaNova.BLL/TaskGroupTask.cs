// Stand-in for the desktop client's task group task (GZTW.AyaNova.BLL, can't be had): a task group's "Tasks" entries

namespace GZTW.AyaNova.BLL
{
    public class TaskGroupTask
    {
        public string Name { get; set; }
    }
}
