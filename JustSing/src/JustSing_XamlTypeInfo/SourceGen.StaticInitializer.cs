/*
 * Delegate type for a parameterless callback that returns nothing.
 */
namespace JustSing.JustSing_XamlTypeInfo;

internal delegate void StaticInitializer();
