/*
 * Keeps a process-wide registry of label templates, each holding its own list of labels that can
 * be checked by label type. Templates enter the shared static list through AddTemplate. AddLabel
 * and Find then match on template Id and take the first match, so a template whose Id repeats an
 * earlier one is never reached by either.
 */
using System.Collections.Generic;
using System.Linq;

namespace DrameTia {
    public class ZebraLabel
    {
        public int TemplateId { get; set; }

        public ZebraLabelType LabelType { get; set; }
        public string RawZebraLabel { get; set; }


        public ZebraLabelTemplate ZebraLabelTemplate { get; set; }
    }
    public class ZebraLabelTemplate
    {
        public int Id { get; set; }

        List<ZebraLabel> labels = new List<ZebraLabel>();
        public List<ZebraLabel> ZebraLabels
        {
            get
            {
                return this.labels;
            }
        }

        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsDefault { get; set; }

        static List<ZebraLabelTemplate> templates = new List<ZebraLabelTemplate>();
        public static List<ZebraLabelTemplate> ZebraLabelTemplates
        {
            get
            {
                return templates;
            }
        }

        public ZebraLabelTemplate()
        {
            labels = new List<ZebraLabel>();
        }

        public static void AddTemplate(ZebraLabelTemplate temp)
        {
            templates.Add(temp);
        }

        /// <summary>
        /// Attaches the label to the first registered template whose Id equals label.TemplateId. If
        /// none matches, the label is dropped without any error, so a template has to be added
        /// before its labels.
        /// </summary>
        public static void AddLabel(ZebraLabel label)
        {
            ZebraLabelTemplate temp = templates.FirstOrDefault(x => x.Id == label.TemplateId);

            if (temp != null)
                temp.ZebraLabels.Add(label);
        }

        internal static ZebraLabelTemplate Find(int templateId)
        {
            return templates.FirstOrDefault(x => x.Id == templateId);
        }

        public bool ContainsLabelFor(ZebraLabelType type)
        {
            ZebraLabel lbl = labels.FirstOrDefault(x => x.LabelType == type);

            return lbl != null;
        }
    }
}
