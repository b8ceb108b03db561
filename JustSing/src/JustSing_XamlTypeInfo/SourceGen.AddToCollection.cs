/*
 * Delegate type that adds an item to a collection instance.
 */
namespace JustSing.JustSing_XamlTypeInfo;

internal delegate void AddToCollection(object instance, object item);
