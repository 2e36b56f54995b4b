/*
 * Describes up to fifteen numbered report fields across six parallel classes, one for each aspect:
 * current value, default, type code, active flag, tag and script. The members run from FLD01 to
 * FLD15 in every class, so one number names the same field in all six, and adding a sixteenth
 * field means adding a member to each class. None of these classes refers to another;
 * ReporterEntity holds one instance of each.
 */
namespace CYRINO.CORE.Entities
{
    /// <summary>
    /// Holds the current value of each field as text, whatever the matching type code says. Each
    /// value is null until set.
    /// </summary>
    public  class FieldValueEntity
    {
        public string FLD01 { get; set; }
        public string FLD02 { get; set; }
        public string FLD03 { get; set; }
        public string FLD04 { get; set; }
        public string FLD05 { get; set; }
        public string FLD06 { get; set; }
        public string FLD07 { get; set; }
        public string FLD08 { get; set; }
        public string FLD09 { get; set; }
        public string FLD10 { get; set; }
        public string FLD11 { get; set; }
        public string FLD12 { get; set; }
        public string FLD13 { get; set; }
        public string FLD14 { get; set; }
        public string FLD15 { get; set; }
    }

    /// <summary>
    /// Holds the default text for each field. Nothing in this class copies these defaults into
    /// FieldValueEntity.
    /// </summary>
    public class FieldDefaultEntity
    {
        public string FLD01Default { get; set; }
        public string FLD02Default { get; set; }
        public string FLD03Default { get; set; }
        public string FLD04Default { get; set; }
        public string FLD05Default { get; set; }
        public string FLD06Default { get; set; }
        public string FLD07Default { get; set; }
        public string FLD08Default { get; set; }
        public string FLD09Default { get; set; }
        public string FLD10Default { get; set; }
        public string FLD11Default { get; set; }
        public string FLD12Default { get; set; }
        public string FLD13Default { get; set; }
        public string FLD14Default { get; set; }
        public string FLD15Default { get; set; }
    }

    /// <summary>
    /// Holds an integer type code for each field. An unset code is 0, which cannot be told apart
    /// from a code explicitly set to 0.
    /// </summary>
    public class FieldTypeEntity
    {
        public int FLD01Type { get; set; }
        public int FLD02Type { get; set; }
        public int FLD03Type { get; set; }
        public int FLD04Type { get; set; }
        public int FLD05Type { get; set; }
        public int FLD06Type { get; set; }
        public int FLD07Type { get; set; }
        public int FLD08Type { get; set; }
        public int FLD09Type { get; set; }
        public int FLD10Type { get; set; }
        public int FLD11Type { get; set; }
        public int FLD12Type { get; set; }
        public int FLD13Type { get; set; }
        public int FLD14Type { get; set; }
        public int FLD15Type { get; set; }

    }

    /// <summary>
    /// Holds an active flag for each field. Every flag starts false, so a new instance marks all
    /// fifteen fields inactive until each is set.
    /// </summary>
    public class FieldActiveEntity
    {
        public bool FLD01Active { get; set; }
        public bool FLD02Active { get; set; }
        public bool FLD03Active { get; set; }
        public bool FLD04Active { get; set; }
        public bool FLD05Active { get; set; }
        public bool FLD06Active { get; set; }
        public bool FLD07Active { get; set; }
        public bool FLD08Active { get; set; }
        public bool FLD09Active { get; set; }
        public bool FLD10Active { get; set; }
        public bool FLD11Active { get; set; }
        public bool FLD12Active { get; set; }
        public bool FLD13Active { get; set; }
        public bool FLD14Active { get; set; }
        public bool FLD15Active { get; set; }
    }

    /// <summary>
    /// Holds the tag text for each field, plus DateFromTAG and DateToTAG for the two date bounds.
    /// Those two have no numbered counterpart in the other five classes.
    /// </summary>
    public class FieldTagEntity
    {
        public string DateFromTAG { get; set; }
        public string DateToTAG { get; set; }
        public string FLD01TAG { get; set; }
        public string FLD02TAG { get; set; }
        public string FLD03TAG { get; set; }
        public string FLD04TAG { get; set; }
        public string FLD05TAG { get; set; }
        public string FLD06TAG { get; set; }
        public string FLD07TAG { get; set; }
        public string FLD08TAG { get; set; }
        public string FLD09TAG { get; set; }
        public string FLD10TAG { get; set; }
        public string FLD11TAG { get; set; }
        public string FLD12TAG { get; set; }
        public string FLD13TAG { get; set; }
        public string FLD14TAG { get; set; }
        public string FLD15TAG { get; set; }
    }

    /// <summary>
    /// Holds the script text for each field; each is null until set.
    /// </summary>
    public class FieldScriptEntity
    {
        public string FLD01Script { get; set; }
        public string FLD02Script { get; set; }
        public string FLD03Script { get; set; }
        public string FLD04Script { get; set; }
        public string FLD05Script { get; set; }
        public string FLD06Script { get; set; }
        public string FLD07Script { get; set; }
        public string FLD08Script { get; set; }
        public string FLD09Script { get; set; }
        public string FLD10Script { get; set; }
        public string FLD11Script { get; set; }
        public string FLD12Script { get; set; }
        public string FLD13Script { get; set; }
        public string FLD14Script { get; set; }
        public string FLD15Script { get; set; }
    }
}
