/*
 * Adds nothing to the inherited command name constants.
 */
namespace LANNOLOR.Amelia.ResultView.Constants
{
    public class CommandNames : LANNOLOR.Amelia.ResultView.Interface.Constants.CommandNames
    {
    }
}
