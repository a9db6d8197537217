/*
 * One habit item with its own GUID and a parent GUID, a name, an on/off flag and a free-text note.
 * Lists of these are carried by the habit request and response types.
 */
namespace Model
{
    public class Habbit
    {
        public string guid { get; set; }
        public string pguid { get; set; }
        public string name { get; set; }
        public bool isOn { get; set; }
        public string note { get; set; }
    }
}
