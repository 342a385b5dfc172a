// Stand-ins for the larger program's types that the controller's aliases name.
namespace AppMsg
{
    public enum ListPropertyLevels { DisplayDefaultProperties, DisplayAllProperties }

    public class CVXmlTask { }
}

namespace GALLANIX.Core.TaskManager
{
    public class TaskMgr { }
}
