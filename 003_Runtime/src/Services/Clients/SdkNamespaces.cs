// Namespaces the SDK's users import (using directives) whose members this build has no use for.
namespace BraroNia.Infra.Http
{
}

namespace BraroNia.Infra.Extensions
{
}

namespace BraroNia.Infra.Tools
{
}

namespace BraroNia.Infra.Storage
{
}

namespace BraroNia.Services.Accounts.RealName
{
}

namespace BraroNia.Services.Rus.Sdk
{
}

namespace BraroNia.IApplication
{
}

namespace BraroNia.Services.Stub
{
}

namespace BraroNia.Services.JobSimulator
{
}

namespace BraroNia.Services.JobSimulator.Infra
{
}

namespace BraroNia.Services.Core.Infra
{
}

namespace BraroNia.Proxima.Persistence.Plugin
{
}

namespace Builtin.Runtime.Functional
{
}
