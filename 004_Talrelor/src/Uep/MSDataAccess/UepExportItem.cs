/*
 * Holds a named, Guid-identified export entry of one of six kinds, plus its links to other entries
 * by Guid and two Guid-to-Guid remapping tables keyed by original id. Every member is a plain
 * get/set property over a field with no checks, so callers may replace any collection wholesale.
 */
using System;
using System.Collections.Generic;

namespace Talrelor.Uep.MSDataAccess
{
    internal class UepExportItem
    {
        /// <summary>
        /// The six kinds an item can be; a new item defaults to InjectionData, the first member,
        /// until ExportItemType is set.
        /// </summary>
        public enum Type {InjectionData, InjectionResult, AnalysisResult, AcquisitionSet, AcquisitionList, Method};

        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private Guid id;

        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        private Type exportItemType;

        public Type ExportItemType
        {
            get { return exportItemType; }
            set { exportItemType = value; }
        }

        /// <summary>
        /// Allocates only the two lists, so Children and Parents can be added to at once, while
        /// SectionMap and StreamMap stay null until assigned.
        /// </summary>
        public UepExportItem()
        {
            Children = new List<Guid>();
            Parents = new List<Guid>();
        }

        private Dictionary<Guid, Guid> sectionMap; // key = original id; value = mapped id

        public Dictionary<Guid, Guid> SectionMap
        {
            get { return sectionMap; }
            set { sectionMap = value; }
        }

        private Dictionary<Guid, Guid> streamMap; // key = original id; value = mapped id

        public Dictionary<Guid, Guid> StreamMap
        {
            get { return streamMap; }
            set { streamMap = value; }
        }
       
        private List<Guid> children;

        public List<Guid> Children
        {
            get { return children; }
            set { children = value; }
        }

        private List<Guid> parents;

        public List<Guid> Parents
        {
            get { return parents; }
            set { parents = value; }
        }

        private bool subItem;

        public bool SubItem
        {
            get { return subItem; }
            set { subItem = value; }
        }
    }
}
