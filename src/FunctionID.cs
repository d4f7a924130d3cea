/*
 * Numbers each server and settings operation from zero in declaration order, so inserting or
 * reordering members shifts every later value.
 */
namespace Ixvera.IFace.Csi
{
    public enum FunctionID : int
    {
        CSISERVER__CONNECT,
        CSISERVER__REMOVE_REF,
        CSISERVER_GET_SETTINGS_SERVER,
        SETTINGS__REMOVE_REF,
        SETTINGS_GET_SETTING,
        SETTINGS_SET_SETTING,
        SETTINGS_GET_POSSIBLE_VALUES,
    }
    
}
