/*
 * Delegate type that stores an item under a key in an instance.
 */
namespace JustSing.JustSing_XamlTypeInfo;

internal delegate void AddToDictionary(object instance, object key, object item);
