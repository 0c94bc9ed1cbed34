/*
 * An empty class with no members; only its type is of use.
 */
namespace Weltenex.Saas.Localization;

public class SaasResource
{
}
