// The game's own namespaces that files import with `using` but in which nothing of the game is
// declared any more. A using directive needs its namespace to exist; inside the same compilation
// an empty declaration is enough. (Zenmetor.Lumberyard.Metrics is declared by the vendor stand-ins
// in stubs/Plugins.)

namespace Zenmetor.Analytics
{
}

namespace pellaNo.Actions
{
}

namespace pellaNo.Attributes
{
}

namespace pellaNo.Constants
{
}

namespace pellaNo.Core
{
}

namespace pellaNo.Database
{
}

namespace pellaNo.Events
{
}

namespace pellaNo.Extensions
{
}

namespace pellaNo.Game
{
}

namespace pellaNo.GameSystems.Achievements
{
}

namespace pellaNo.GameSystems.Anim
{
}

namespace pellaNo.GameSystems.Notification
{
}

namespace pellaNo.Inventory
{
}

namespace pellaNo.Manager.states
{
}

namespace pellaNo.Math
{
}

namespace pellaNo.Menus.SwipeMenu
{
}

namespace pellaNo.Networking
{
}

namespace pellaNo.Pooling
{
}

namespace pellaNo.Quest
{
}

namespace pellaNo.SM
{
}

namespace pellaNo.Scene
{
}

namespace pellaNo.Screen
{
}

namespace pellaNo.Scripting
{
}

namespace pellaNo.Settings
{
}

namespace pellaNo.Sound
{
}

namespace pellaNo.Touch
{
}

namespace pellaNo.UserContent
{
}

namespace pellaNo.UserProfile
{
}

namespace pellaNo.UserStats
{
}

namespace pellaNo.UserUpdates
{
}
