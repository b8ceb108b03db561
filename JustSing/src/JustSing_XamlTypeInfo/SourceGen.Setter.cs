/*
 * Delegate type that writes a value to an instance, both untyped.
 */
namespace JustSing.JustSing_XamlTypeInfo;

internal delegate void Setter(object instance, object value);
