namespace ElmetroMigration
{
}

namespace ElmeTroMobileClassesAndroid
{
}

namespace MetroUI
{
}

namespace BelnoLix.Adapters
{
}

namespace BelnoLix.Helpers
{
}

namespace BelnoLix.Utils
{
}
