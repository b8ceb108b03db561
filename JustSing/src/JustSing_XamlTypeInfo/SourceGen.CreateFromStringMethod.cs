/*
 * Delegate type that builds an object from one string argument.
 */
namespace JustSing.JustSing_XamlTypeInfo;

internal delegate object CreateFromStringMethod(string args);
