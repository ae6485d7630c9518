/*
 * An ArrayList that accepts Primer, PrimerSet and PCRPrimerPair items and can present a filtered
 * view. Filter stores the list an IResultFilter builds from the collection. While FilterApplied is
 * true, Count and the indexer read that list instead, and Sort drops the filter and orders the
 * full list. Contains matches items by the primer instances they hold. The collection round-trips
 * through XML and a binary form whose single tag, taken from the first item, names the item kind.
 */
using System;
using System.Collections;
using Telvonix.SequenceFramework.Interfaces;
using Telvonix.SequenceFramework.Analysis;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

namespace Telvonix.SequenceFramework.Sequence
{
    public class PrimerCollection : ArrayList, Telvonix.SequenceFramework.Interfaces.IXml, Telvonix.SequenceFramework.Interfaces.IResult
    {
        /// <summary>
        /// Holds the last comparer passed to Sort; it is read only through CurrentComparer.
        /// </summary>
        private System.Collections.IComparer currentComparer;
        /// <summary>
        /// Built by the filter and read only while filterApplied is true.
        /// </summary>
        private ArrayList filteredCollection;
        private bool filterApplied = false;
        private IResultFilter filter = null;

        /* Constructor */
        public PrimerCollection(System.Collections.ICollection c) : base(c) { }
        public PrimerCollection(int capacity) : base(capacity) { }
        public PrimerCollection() : base() { }

        // add a primer to the collection
        public override int Add(object o)
        {
            // Only these three kinds are accepted; anything else raises an exception that names
            // the item.
            if (o is Primer)
            {
                return base.Add(o);
            }
            else if (o is PrimerSet)
            {
                return base.Add(o);
            }
            else if (o is PCRPrimerPair)
            {
                return base.Add(o);
            }
            else
            {
                throw new Exception("Cannot add " + o.ToString() + " to a PrimerCollection");
            }
        }

        /// <summary>
        /// Chosen at compile time for Primer-typed arguments, and it skips the type check.
        /// </summary>
        public int Add(Primer p)
        {
            return base.Add(p);
        }

        // remove a primer from the collection
        public override void Remove(object o)
        {
            // Items of any other type are ignored without an error.
            if (o is Primer)
            {
                base.Remove(o);
            }
            else if (o is PrimerSet)
            {
                base.Remove(o);
            }
            else if (o is PCRPrimerPair)
            {
                base.Remove(o);
            }
        }

        public void Remove(Primer p)
        {
            base.Remove(p);
        }

        public override void Sort(System.Collections.IComparer comparer)
        {
            // Sorting reorders the full list, so an earlier filtered list would no longer match
            // it; the filter is dropped rather than run again.
            this.filter = null;
            this.filterApplied = false;
            base.Sort(comparer);
            this.currentComparer = comparer;
        }

        // returns the collection into a string representation
        public override string ToString()
        {
            string rep = base.ToString() + "\n";
            foreach (object seq in this)
            {
                rep = rep + seq.ToString() + "\n";
            }
            return rep;
        }

        public IResultFilter CurrentFilter
        {
            get
            {
                return this.filter;
            }
        }

        public bool FilterApplied
        {
            get
            {
                return this.filterApplied;
            }
            // Switches between the full and the filtered view without running the filter again.
            set
            {
                this.filterApplied = value;
            }
        }

        public void Filter(IResultFilter filter)
        {
            this.filter = filter;
            // filterApplied is cleared before the filter runs, so the filter reads the full
            // collection through Count and the indexer instead of an older filtered list. A null
            // filter removes the view.
            this.filterApplied = false;
            if (filter != null)
            {
                filteredCollection = filter.Filter(this);
                this.filterApplied = true;
            }
            else
            {
                this.filteredCollection = null;
            }
        }

        public System.Collections.IComparer CurrentComparer
        {
            get
            {
                return this.currentComparer;
            }
        }

        // get the number of items in the collection
        public override int Count
        {
            get
            {
                // Reports the filtered count while the view is on, so loops bounded by Count walk
                // the filtered list.
                if (filterApplied)
                {
                    return filteredCollection.Count;
                }
                else
                {
                    return base.Count;
                }
            }
        }

        public override bool Contains(object item)
        {
            // Two PrimerSets match when their forward, reverse and sequencing primers are the same
            // instances, even if the set objects differ.
            if (item is PrimerSet)
            {
                PrimerSet existing = (PrimerSet)item;
                // The loop casts every element to the probe's type, so this path expects a
                // collection that holds only that kind.
                foreach (PrimerSet primerSet in this)
                {
                    if (primerSet.PCRPrimers.ForwardPrimer == existing.PCRPrimers.ForwardPrimer &&
                        primerSet.PCRPrimers.ReversePrimer == existing.PCRPrimers.ReversePrimer &&
                        primerSet.SequencingPrimer == existing.SequencingPrimer)
                    {
                        return true;
                    }
                }
                return false;
            }
            if (item is PCRPrimerPair)
            {
                PCRPrimerPair existing = (PCRPrimerPair)item;
                foreach (PCRPrimerPair primerSet in this)
                {
                    if (primerSet.ForwardPrimer == existing.ForwardPrimer &&
                        primerSet.ReversePrimer == existing.ReversePrimer)
                    {
                        return true;
                    }
                }
                return false;
            }
            if (item is Primer)
            {
                Primer existing = (Primer)item;
                foreach (Primer primer in this)
                {
                    // This is reference equality, so a separate Primer with the same content isn't
                    // found.
                    if (primer == existing)
                    {
                        return true;
                    }
                }
                return false;
            }
            // Other types fall back to ArrayList.Contains, which uses Equals.
            return base.Contains(item);
        }

        // get an item from the collection
        // uses a special case for out of bounds access. Returns null instead. Throws exception otherwise.
        public override object this[int index]
        {
            get
            {
                // The range is checked against the full list even while a filter is on.
                // Out-of-range indexes, including negative ones, return null instead of throwing.
                if (base.Count > index && index >= 0)
                {
                    if (filterApplied)
                    {
                        return filteredCollection[index];
                    }
                    else
                    {
                        return base[index];
                    }
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // While the view is on, writes go to the filtered list only and the full list
                // keeps its old item.
                if (!filterApplied)
                {
                    base[index] = value;
                }
                else
                {
                    filteredCollection[index] = value;
                }
            }
        }

        public byte[] WriteToStream()
        {
            MemoryStream memoryStreamWriter = new MemoryStream();
            PDEXBinaryWriter binaryWriter = new PDEXBinaryWriter(memoryStreamWriter);

            // write number of primerpairs
            int arrayLength = this.Count;
            // The layout is an int16 item count, then, if there are items, one type byte for all
            // of them and each item as an int32 length plus its bytes. The count is this.Count,
            // which follows the filtered view when one is applied.
            binaryWriter.Write((short)arrayLength);

            if (this.Count > 0)
            {
                // write primer type
                byte type = 0;
                // Only the first item sets the tag: 2 for SequencingPrimer, 1 for PCRPrimerPair, 3
                // for PrimerSet, 4 for PCRPrimer and 0 otherwise. SequencingPrimer is tested
                // before PCRPrimer.
                if (this[0] is SequencingPrimer)
                {
                    type = 2;
                }
                else if (this[0] is PCRPrimerPair)
                {
                    type = 1;
                }
                else if (this[0] is PrimerSet)
                {
                    type = 3;
                }
                else if (this[0] is PCRPrimer)
                {
                    type = 4;
                }
                binaryWriter.Write(type);
                foreach (IResult result in this)
                {
                    // Each item must implement IResult, and its bytes are length-prefixed so the
                    // reader can slice them back out.
                    byte[] buffer = result.WriteToStream();
                    int length = buffer.GetLength(0);
                    binaryWriter.Write(length);
                    binaryWriter.Write(buffer);
                }
            }

            // Trims the capacity so GetBuffer returns only the written bytes.
            memoryStreamWriter.Capacity = (int)memoryStreamWriter.Length;
            binaryWriter.Close();
            memoryStreamWriter.Close();
            return memoryStreamWriter.GetBuffer();
        }

        public void ReadFromStream(byte[] data, Template template)
        {
            MemoryStream memoryReader = new MemoryStream(data);
            PDEXBinaryReader binaryReader = new PDEXBinaryReader(memoryReader);

            // Items read here are appended to what the collection already holds.
            int arrayLength = binaryReader.ReadInt16();

            if (arrayLength > 0)
            {
                byte type = binaryReader.ReadByte();
                // Tag 1 sets the count to 0 and reads no items, and tag 3 matches no branch, so
                // both leave the collection unchanged.
                if (type == 1) // PCRPrimerPairs
                {
                    arrayLength = 0;
                }
                else if (type == 2) // Sequencing Primers
                {
                    for (int n = 0; n < arrayLength; n++)
                    {
                        int length = binaryReader.ReadInt32();
                        byte[] buffer = binaryReader.ReadBytes(length);
                        SequencingPrimer seqPrime = new SequencingPrimer();
                        seqPrime.ReadFromStream(buffer, template);
                        // The penalty is recalculated after each item is read and before it is
                        // added.
                        seqPrime.CalculatePenalty();
                        this.Add(seqPrime);
                    }
                }
                else if (type == 4 || type == 0)// PCR Primers
                {
                    // Tag 0, which is written for an unrecognised first item, is read back as PCR
                    // primers too.
                    for (int n = 0; n < arrayLength; n++)
                    {
                        int length = binaryReader.ReadInt32();
                        byte[] buffer = binaryReader.ReadBytes(length);
                        PCRPrimer pcrPrimer = new PCRPrimer();
                        pcrPrimer.ReadFromStream(buffer, template);
                        pcrPrimer.CalculatePenalty();
                        this.Add(pcrPrimer);
                    }
                }
            }
            binaryReader.Close();
            memoryReader.Close();
        }

        public string Xml
        {
            get
            {
                StringBuilder sb = new StringBuilder("<PrimerCollection>");
                // Every item must implement IXml, and their XML is concatenated under one
                // PrimerCollection root.
                foreach (IXml asr in this)
                {
                    sb.Append(asr.Xml);
                }
                sb.Append("</PrimerCollection>");
                return sb.ToString();
            }
            set
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(value);
                // Elements are dispatched by name, and ParsedSequence elements further by a
                // primerType attribute matching a PrimerType name. Unmatched elements are skipped,
                // and parsed items are appended.
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    if (node.Name.Equals("ParsedSequence"))
                    {
                        if (node.Attributes["primerType"].InnerText.Equals(PrimerType.PCRPrimer.ToString()))
                        {
                            PCRPrimer primer = new PCRPrimer();
                            primer.Xml = node.OuterXml;
                            this.Add(primer);
                        }
                        else if (node.Attributes["primerType"].InnerText.Equals(PrimerType.SequencingPrimer.ToString()))
                        {
                            SequencingPrimer primer = new SequencingPrimer();
                            primer.Xml = node.OuterXml;
                            this.Add(primer);
                        }
                    }
                    else if (node.Name.Equals("PCRPrimerPair"))
                    {
                        PCRPrimerPair primerPair = new PCRPrimerPair();
                        primerPair.Xml = node.OuterXml;
                        this.Add(primerPair);
                    }
                    else if (node.Name.Equals("PrimerSet"))
                    {
                        PrimerSet primerSet = new PrimerSet();
                        primerSet.Xml = node.OuterXml;
                        this.Add(primerSet);
                    }
                }
            }
        }
    }
}
