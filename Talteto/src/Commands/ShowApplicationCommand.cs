namespace Talteto.Commands
{
    public class ShowApplicationCommand
    {
        
    }
}
