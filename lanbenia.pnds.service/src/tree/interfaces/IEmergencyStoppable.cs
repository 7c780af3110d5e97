/*
 * Parameterless delegate and interface for reacting to an emergency stop activation.
 */
namespace lanbenia.pnds.service.tree.interfaces
{
    public delegate void EmergencyStopActivated();

    public interface IEmergencyStoppable
    {
        void EmergencyStopActivated();
    }
    

    
}
