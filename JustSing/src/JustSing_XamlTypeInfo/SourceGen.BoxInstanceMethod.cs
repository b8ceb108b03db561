/*
 * Delegate type that takes one object instance and returns an object.
 */
namespace JustSing.JustSing_XamlTypeInfo;

internal delegate object BoxInstanceMethod(object instance);
