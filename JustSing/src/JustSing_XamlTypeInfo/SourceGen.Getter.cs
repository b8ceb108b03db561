/*
 * Delegate type that reads a value from an instance as object.
 */
namespace JustSing.JustSing_XamlTypeInfo;

internal delegate object Getter(object instance);
