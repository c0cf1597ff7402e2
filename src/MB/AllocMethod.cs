/*
 * Two allocation choices, named after the HGlobal and CoTaskMem memory allocators.
 */
namespace WindowsFirewallControl.MB
{
    internal enum AllocMethod
    { 
        HGlobal,
        CoTaskMem        
    };

}
