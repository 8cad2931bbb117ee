// Stand-in assembly attributes: the plug-in overrides protected internal members of the stand-ins.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DiversityRemastered")]
