/*
 * Delegate type for a parameterless factory that returns an object.
 */
namespace JustSing.JustSing_XamlTypeInfo;

internal delegate object Activator();
