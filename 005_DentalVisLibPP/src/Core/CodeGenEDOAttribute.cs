/*
 * A class-only marker attribute and one empty class that carries it.
 */
namespace Dental.VisLibPP.Core;

[AttributeUsage(AttributeTargets.Class)]
public class CodeGenEDOAttribute : Attribute{}

[CodeGenEDO]
public class CodeGenEDOEntry{}
