/*
 * Client kinds; Helmet, being 0, is the default when none is set.
 */
namespace Zalvotia.Ics.Helmet.Enums;

public enum HelmetClientType
{
    Helmet,
    Forklift
}
