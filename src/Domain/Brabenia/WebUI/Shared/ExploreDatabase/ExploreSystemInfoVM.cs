/*
 * Declares an empty view model class with no members or behaviour.
 */
namespace Brabenia.WebUI.Shared.ExploreDatabase;

public class ExploreSystemInfoVM
{
}
