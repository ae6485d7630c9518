/*
 * Holds the results of one assay design analysis in three collections: sequencing primers, PCR
 * primer pairs, and primer sets whose members point into the first two. One "final" choice is kept
 * per collection. Adding, removing, sorting and filtering primer sets raise
 * CombinationResultsChanged. Setting the final primer set also moves the other two final choices
 * to that set's primers. Results round-trip through a binary buffer and an XML string, and both
 * store primer-set references as indices into the other two collections, so those collections are
 * always restored before the primer sets.
 */
using System;
using System.Collections;
using System.Xml;

using Telvonix.SequenceFramework.Sequence;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Interfaces;
using Telvonix.SequenceFramework.Analysis;

namespace FrameworkAssayDesign
{
	#region Results

	/// <summary>
	/// Each final choice must be a member of its own collection. The Final* setters store null when
	/// the value is not found there.
	/// </summary>
	public class CResults : IXml, IResult
	{
		PrimerCollection sequencingPrimerRes;
		PrimerCollection pcrPrimerRes;
		/// <summary>
		/// Entries here share their SequencingPrimer and PCRPrimers objects with the two
		/// collections above. Serialization depends on finding them there by IndexOf.
		/// </summary>
		PrimerCollection primerSetRes;
		bool newAnalysis;
		/// <summary>
		/// Filled by ReadFromStream and the Xml setter. PrimerSetSortOrder returns it only while
		/// primerSetRes has no current comparer.
		/// </summary>
		SortOrder initialPrimerSetSortOrder; // Field needed because of serialization. Can be removed when old format is removed.

		/// <summary>
		/// Remembered from the last SortPrimerSetResults call and reapplied by SetResults. It stays
		/// null until that call happens.
		/// </summary>
		SequencingPrimerPositionFilter positionFilter;

		SequencingPrimer finalSequencingPrimer = null;
		PCRPrimerPair finalPCRPrimerPair = null;
		PrimerSet finalPrimerSet = null;

		Template template;

		// Fired whenever results change significantly (not whenever FP, FS, FPP are changed)
		public event ResultHandler CombinationResultsChanged;		
		/// <summary>
		/// Fired by the property setters only when the new value is found in its collection.
		/// FinalPrimerSetChanged is the exception: it also fires when the final set is cleared.
		/// </summary>
		public event ResultHandler FinalSequencingPrimerChanged;
		public event ResultHandler FinalPCRPrimerPairChanged;
		public event ResultHandler FinalPrimerSetChanged;

		/// <summary>
		/// Starting with empty collections lets AddPrimerSetToList append without null checks on
		/// the primer lists.
		/// </summary>
		public CResults()
		{
			sequencingPrimerRes = new PrimerCollection();
			pcrPrimerRes = new PrimerCollection();
			primerSetRes = new PrimerCollection();
			NewAnalysis = false;
		}

		#region Public methods

		/// <summary>
		/// Sorting runs before filtering, so the filter sees the new order. On an empty or null
		/// collection nothing happens: the filter is not stored and no event fires.
		/// </summary>
		public void SortPrimerSetResults(ScoreComparer sc, SequencingPrimerPositionFilter filter)
		{
			if (primerSetRes != null && primerSetRes.Count > 0)
			{
				positionFilter = filter;

				primerSetRes.Sort(sc);
				primerSetRes.Filter(positionFilter);

				if (CombinationResultsChanged != null)
				{
					CombinationResultsChanged(this,new EventArgs());
				}
			}
		}

		/// <summary>
		/// Returns the position of an existing equal set (0 or more). For a newly added set it
		/// returns -(position + 1), taken after sort and filter. For example, a new set that ends
		/// up at position 2 gives -3. A null set gives -1, the same value as a new set placed at
		/// position 0.
		/// </summary>
		public int AddPrimerSetToList(PrimerSet ps, ScoreComparer sc, SequencingPrimerPositionFilter filter)
		{
			#region Preconditions
			if (ps == null)
			{
				return -1;
			}
			#endregion

			int index;

			string fwName = ps.PCRPrimers.ForwardPrimer.Representation;
			string revName = ps.PCRPrimers.ReversePrimer.Representation;
			string seqName = ps.SequencingPrimer.Representation;
			index = -1;			

			if (primerSetRes == null)
			{
				primerSetRes = new PrimerCollection();
			}

			int count = 0;

			// Filtering is switched off for the duplicate search and id scan so they run over the
			// collection with FilterApplied false. The caller's setting is put back at the end
			// whichever branch runs.
			bool oldFilter = primerSetRes.FilterApplied;

			primerSetRes.FilterApplied = false;

			foreach (PrimerSet p in primerSetRes)
			{
				// Two sets count as equal when all three primers match on Representation and
				// PrimingPosition. Id, score and analysis results are not compared.
				if (ps.PCRPrimers.ForwardPrimer.Representation == p.PCRPrimers.ForwardPrimer.Representation 
					&& ps.PCRPrimers.ReversePrimer.Representation == p.PCRPrimers.ReversePrimer.Representation
					&& ps.SequencingPrimer.Representation == p.SequencingPrimer.Representation
					&& ps.PCRPrimers.ForwardPrimer.PrimingPosition == p.PCRPrimers.ForwardPrimer.PrimingPosition
					&& ps.PCRPrimers.ReversePrimer.PrimingPosition == p.PCRPrimers.ReversePrimer.PrimingPosition
					&& ps.SequencingPrimer.PrimingPosition == p.SequencingPrimer.PrimingPosition)
				{
					// Primer set already in collection
					index = count;
					break;
				}
				count++;
			}
			
			// Add primer set to primerSetRes
			if (index < 0)
			{
				// A corresponding primer set does not already exist

				// Id is one more than the highest id in use, so ids stay unique after a removal
				int highestId = 1;
				// Example: existing ids 1, 2 and 5 give 6. An empty collection gives 1.
				foreach (PrimerSet p in primerSetRes)
				{
					if (p.Id >= highestId)
					{
						highestId = p.Id + 1;
					}
				}
				ps.Id = highestId;

				// The new set's primers are appended to the primer lists too, so WriteToStream and
				// the Xml getter can find them by index.
				sequencingPrimerRes.Add(ps.SequencingPrimer);
				pcrPrimerRes.Add(ps.PCRPrimers);
				primerSetRes.Add(ps);

				primerSetRes.Sort(sc);
				primerSetRes.Filter(filter);
				// IndexOf runs after Sort and Filter, so the encoded position reflects the new
				// order.
				index = -(primerSetRes.IndexOf(ps) + 1);

				if (CombinationResultsChanged != null)
				{
					CombinationResultsChanged(this,new EventArgs());
				}
			}
			
			primerSetRes.FilterApplied = oldFilter;
			// Set even when a duplicate was found and nothing was added.
			NewAnalysis = true;
			return index;
		}


		/// <summary>
		/// Only the set itself is removed. Its sequencing primer and PCR pair stay in their own
		/// lists.
		/// </summary>
		public void RemovePrimerSetFromList(PrimerSet ps, ScoreComparer sc, SequencingPrimerPositionFilter filter)
		{
			if (ps != null)
			{
				// Clearing goes through the FinalPrimerSet setter, so FinalPrimerSetChanged fires
				// before the set leaves the collection.
				if (ps == FinalPrimerSet)
				{
					// If the Primer Set that is about to be removed is Final, clear the final primer set
					FinalPrimerSet = null;
				}
				primerSetRes.Remove(ps);
				primerSetRes.Sort(sc);
				primerSetRes.Filter(filter);				
				if (CombinationResultsChanged != null)
				{
					CombinationResultsChanged(this,new EventArgs());
				}
				NewAnalysis = true;
			}
		}

		/// <summary>
		/// The final choices, NewAnalysis and the stored filter are left as they are.
		/// </summary>
		public void ClearResults()
		{
			primerSetRes.Clear();
			pcrPrimerRes.Clear();
			sequencingPrimerRes.Clear();

			if (CombinationResultsChanged != null)
			{
				CombinationResultsChanged(this,new EventArgs());
			}
		}

		/// <summary>
		/// Compares id against the Name of every primer used by a primer set. Primers that appear
		/// only in the two primer lists are not checked. A null set collection gives true.
		/// </summary>
		public bool IsUniquePrimerId(string id)
		{
			if (primerSetRes != null)
			{
				foreach (PrimerSet ps in primerSetRes)
				{
					string fwId = ps.PCRPrimers.ForwardPrimer.Name;
					string revId = ps.PCRPrimers.ReversePrimer.Name;
					string seqId = ps.SequencingPrimer.Name;

					if (
						fwId == id
						||
						revId == id
						||
						seqId == id
						)
					{
						return false;
					}
				}		
			}
			return true;
		}

		/// <summary>
		/// Set three type of primers analyzed in an assay design session.
		/// PrimerCollection is made up by three objects: A collection of sequencing primers, a collection of PCR primer pairs, and a collection of primer sets.
		/// Primer set in the third collection references primers in the two other collections.
		/// </summary>
		/// <param name="sequencingPrimers">Sequencing primers</param>
		/// <param name="pcrPrimerPairs">PCR primer pairs</param>
		/// <param name="primerSets">Primer sets</param>
		public void SetResults(PrimerCollection sequencingPrimers, PrimerCollection pcrPrimerPairs, PrimerCollection primerSets)
		{
			sequencingPrimerRes = sequencingPrimers;
			if (sequencingPrimers != null)
			{
				#region Precondition
				foreach (object o in sequencingPrimers)
				{
					if (!(o is SequencingPrimer))
					{
						throw new Exception("Member of sequencingPrimerRes of wrong type");
					}
				}
				#endregion

				if (sequencingPrimerRes.Count > 0)
				{
					// The FinalSequencingPrimer setter looks the value up in sequencingPrimerRes,
					// which is why the field is assigned first.
					FinalSequencingPrimer = (SequencingPrimer)sequencingPrimerRes[0];
				}
			}
			else
			{
				sequencingPrimerRes = null;
			}

			pcrPrimerRes = pcrPrimerPairs;
			if (pcrPrimerPairs != null)
			{
				#region Precondition
				foreach (object o in pcrPrimerPairs)
				{
					if (!(o is PCRPrimerPair))
					{
						throw new Exception("Member of pcrPrimers of wrong type");
					}
				}
				#endregion

				if (pcrPrimerRes.Count > 0)
				{
					FinalPCRPrimer = (PCRPrimerPair)pcrPrimerRes[0];
				}
			}
			else
			{
				finalPCRPrimerPair = null;
			}

			primerSetRes = primerSets;
			if (primerSets != null)
			{
				#region Precondition
				foreach (object o in primerSets)
				{
					if (!(o is PrimerSet))
					{
						throw new Exception("Member of primerSets of wrong type");
					}
				}
				#endregion

				if (primerSetRes.Count > 0)
				{
					// This setter also overwrites the final sequencing primer and PCR pair chosen
					// above with this set's own primers, when those are found in their lists.
					FinalPrimerSet = (PrimerSet)primerSetRes[0];
				}
			}
			else
			{
				FinalSequencingPrimer = null;
			}

			if (primerSetRes != null)
			{
				// Uses the filter from the last SortPrimerSetResults call, which may be null.
				primerSetRes.Filter(positionFilter);
			}

			if (CombinationResultsChanged != null)
			{
				CombinationResultsChanged(this,new EventArgs());
			}

			NewAnalysis = true;
		}
		#endregion

		#region Properties

		/// <summary>
		/// The template of all contained sequences
		/// </summary>
		public Template Template
		{
			get{ return template; }
			set{ template = value; }
		}
		
		#region Serialization
		/// <summary>
		/// Layout: a short count of sequencing primers. If that count is nonzero, an int length,
		/// that collection's bytes and a short final index follow. Then a short pair count, and for
		/// nonzero counts the forward and reverse primer blocks, per-pair index and analysis
		/// blocks, and a short final index. Then the primer-set count, the set entries, a short
		/// sort order and a short final index. The filter is lifted first so every set is written
		/// and all indices refer to the whole collection.
		/// </summary>
		public byte[] WriteToStream()
		{
			IResultFilter currentFilter = CombinationResults.CurrentFilter;
			CombinationResults.Filter(null);

			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			PDEXBinaryWriter bw = new PDEXBinaryWriter(ms);

			int count = 0;

			// Sequencing Primers
			if (sequencingPrimerRes != null && sequencingPrimerRes.Count > 0)
			{
				// Number of sequencing primers
				count = sequencingPrimerRes.Count;
				bw.Write((short)count);

				// All sequencing primers
				byte[] dataBlob = sequencingPrimerRes.WriteToStream();
				int len = dataBlob.GetLength(0);
				bw.Write(len);
				bw.Write(dataBlob);

				// IndexOf gives -1 when there is no final primer. ReadFromStream ignores any index
				// outside the collection.
				int index = sequencingPrimerRes.IndexOf(finalSequencingPrimer);
				bw.Write((short)index);
			}
			else
			{
				count = 0;
				bw.Write((short)count);
			}
	


			
			// Forward and reverse primers are collected without repeats, so a primer shared by
			// several pairs is written once. Example: pairs (F1,R1) and (F1,R2) give forward list
			// [F1], reverse list [R1,R2] and index pairs (0,0) and (0,1).
			if (pcrPrimerRes != null && pcrPrimerRes.Count > 0)
			{
				// Collection of all unpaired PCR primers
				PrimerCollection fwPCRColl = new PrimerCollection();
				PrimerCollection revPCRColl = new PrimerCollection();


				foreach(PCRPrimerPair p in pcrPrimerRes)
				{
					PCRPrimer fw = p.ForwardPrimer;
					PCRPrimer rev = p.ReversePrimer;
					
					if(!fwPCRColl.Contains(fw))
					{
						fwPCRColl.Add(fw);
					}
					if(!revPCRColl.Contains(rev))
					{
						revPCRColl.Add(rev);
					}
				}

				count = pcrPrimerRes.Count;
				bw.Write((short)count);
				
				// All unpaired PCR primers
				// Separate arrays
				// First forward
				byte[] buffer = fwPCRColl.WriteToStream();
				int len = buffer.GetLength(0);
				bw.Write(len);
				bw.Write(buffer);
				// Then reverse
				buffer = revPCRColl.WriteToStream();
				len = buffer.GetLength(0);
				bw.Write(len);
				bw.Write(buffer);

				// Write how primers are mapped in PCRPrimer collection
				foreach(PCRPrimerPair p in pcrPrimerRes)
				{
					// These indices point into the repeat-free lists above. ReadFromStream uses
					// them to rebuild each pair from the shared primer objects.
					int index1 = fwPCRColl.IndexOf(p.ForwardPrimer);
					int index2 = revPCRColl.IndexOf(p.ReversePrimer);

					bw.Write((short)index1);
					bw.Write((short)index2);

					// Analysis results, specific for primer pair
					buffer = p.AnalysisResult.WriteToStream();
					len = buffer.GetLength(0);
					bw.Write(len);
					bw.Write(buffer);
				}

				// Index of best PCR Primer
				int finalPCRPrimerIndex = pcrPrimerRes.IndexOf(finalPCRPrimerPair);
				bw.Write((short)finalPCRPrimerIndex);



			}
			else
			{
				count = 0;
				bw.Write((short)count);
			}


			// Collection of primer sets
			if (primerSetRes != null && pcrPrimerRes != null && sequencingPrimerRes != null && sequencingPrimerRes.Count > 0 && pcrPrimerRes.Count > 0)
			{
				count = primerSetRes.Count;
				bw.Write((short)count);

				
				// Iterate over collection of primer sets. Find index (in unpaired lists) of primers used in primer set.
				foreach (PrimerSet p in primerSetRes)
				{
					PCRPrimerPair pp = p.PCRPrimers;
					// fwPCRIndex holds the position of the whole pair in pcrPrimerRes. The reader
					// uses it as the pair index.
					int fwPCRIndex = pcrPrimerRes.IndexOf(pp);
					SequencingPrimer sp = p.SequencingPrimer;
					int seqIndex = sequencingPrimerRes.IndexOf(sp);
					
					// A set whose pair or sequencing primer is missing from the lists is still
					// counted. It is written as a lone -1 id with no body.
					if (fwPCRIndex >= 0 && fwPCRIndex < pcrPrimerRes.Count && seqIndex >= 0 && seqIndex < sequencingPrimerRes.Count)
					{
						byte[] buffer = p.AnalysisResult.WriteToStream();
						int len = buffer.GetLength(0);

						bw.Write((short)p.Id);
						bw.Write((short)fwPCRIndex);
						bw.Write((short)seqIndex);

						// Store if primer set was manually edited or not

						bw.Write(p.ManualEdited);
						
						bw.Write(len);
						bw.Write(buffer);
					}
					else
					{
						// Referencing primer that does not exist
						bw.Write((short)-1);
					}
				}
				// The enum goes through int to fit the short field that ReadFromStream casts back
				// to SortOrder.
				bw.Write((short)(int)PrimerSetSortOrder); 
				bw.Write((short)primerSetRes.IndexOf(finalPrimerSet));
			}
			else
			{
				count = 0;
				bw.Write(count);
			}

			// Shrinking Capacity to Length makes GetBuffer return an array holding exactly the
			// written bytes. This has to happen before Close, because the stream no longer accepts
			// the change after that.
			ms.Capacity = (int)ms.Length;

			bw.Close();
			ms.Close();

			// A filter that was null before the call stays unset.
			if (currentFilter != null)
			{
				CombinationResults.Filter(currentFilter);
			}
			return ms.GetBuffer();
		}

		/// <summary>
		/// Read PrimerCollection from a serialized (as binary array) format
		/// </summary>
		/// <param name="data">Data to be read - the serialized format</param>
		/// <param name="template">The template on which this primer collection is based</param>
		public void ReadFromStream(byte[] data, Template template)
		{
			System.IO.MemoryStream ms = new System.IO.MemoryStream(data);
			PDEXBinaryReader br = new PDEXBinaryReader(ms);
			int count = br.ReadInt16();
			int bytes = 0;
			sequencingPrimerRes = new PrimerCollection();
			pcrPrimerRes = new PrimerCollection();
			primerSetRes = new PrimerCollection();

			// Sequencing Primers
			if (count > 0)
			{				
				bytes = br.ReadInt32();
				byte[] buffer = new byte[bytes];
				buffer = br.ReadBytes(bytes);
				sequencingPrimerRes.ReadFromStream(buffer, template);

				int index = br.ReadInt16();
				if (index >= 0 && index < sequencingPrimerRes.Count)
				{
					finalSequencingPrimer = (SequencingPrimer)sequencingPrimerRes[index];
				}
			}

			// PCR Primers
			count = br.ReadInt16();
			if (count > 0)
			{
				PrimerCollection fwPCRColl = new PrimerCollection();
				PrimerCollection revPCRColl = new PrimerCollection();

				// First forward 
				bytes = br.ReadInt32();
				byte[] buffer = br.ReadBytes(bytes);
				fwPCRColl.ReadFromStream(buffer, template);
				// Then reverse
				bytes = br.ReadInt32();
				buffer = br.ReadBytes(bytes);
				revPCRColl.ReadFromStream(buffer, template);

				for (int i=0; i<count; i++)
				{					
					int index1 = br.ReadInt16();
					int index2 = br.ReadInt16();
					// Pairs that shared a primer when written share the same primer object again
					// after reading.
					PCRPrimerPair p  = new PCRPrimerPair((PCRPrimer)fwPCRColl[index1], (PCRPrimer)revPCRColl[index2]);
					// Read result for primer set
					bytes = br.ReadInt32();
					buffer = br.ReadBytes(bytes);
					p.AnalysisResult.ReadFromStream(buffer, template);
					// Penalties are not stored in the stream. They are recomputed from the
					// analysis results just read.
					p.CalculatePenalty();
					pcrPrimerRes.Add(p);
				}

				// Final primer set
				// Must verify that final primer set was actually read
				int finalPCRPrimerIndex = br.ReadInt16();
				if (finalPCRPrimerIndex >= 0 && finalPCRPrimerIndex < pcrPrimerRes.Count)
				{
					finalPCRPrimerPair = (PCRPrimerPair)pcrPrimerRes[finalPCRPrimerIndex];
				}

			}

			// Primer sets
			count = br.ReadInt16();
			// Mirrors the writer, which writes set entries only when both primer lists are
			// non-empty.
			if (count > 0 && sequencingPrimerRes.Count > 0 && pcrPrimerRes.Count > 0)
			{
				for (int i=0; i<count; i++)
				{
					int id = br.ReadInt16();
					// An id of -1 is a placeholder entry that carries nothing else, so no further
					// fields are read for it.
					if (id != -1)
					{
						// Is a correct primer set identifier
						PrimerSet ps = new PrimerSet();
						int index1 = br.ReadInt16();
						int index2 = br.ReadInt16();
						ps.ManualEdited = br.ReadBoolean();
						ps.Id = id;
						// index1 is the pair's position in pcrPrimerRes, and index2 is the
						// sequencing primer's position.
						ps.PCRPrimers = (PCRPrimerPair)pcrPrimerRes[index1];
						ps.SequencingPrimer = (SequencingPrimer)sequencingPrimerRes[index2];
						bytes = br.ReadInt32();
						byte[] buffer = br.ReadBytes(bytes);
						ps.AnalysisResult.ReadFromStream(buffer, template);
						ps.CalculatePenalty();
						primerSetRes.Add(ps);
					}
				}

				// A freshly read collection has no comparer, so PrimerSetSortOrder falls back to
				// this stored value.
				initialPrimerSetSortOrder = (SortOrder)br.ReadInt16();
				// Final primer set
				int finalPrimerSetIndex = br.ReadInt16();
				if (finalPrimerSetIndex >= 0 && finalPrimerSetIndex < primerSetRes.Count)
				{
					finalPrimerSet = (PrimerSet)primerSetRes[finalPrimerSetIndex];
				}
			}		

			br.Close();
			ms.Close(); 
		}


		/// <summary>
		/// Builds an AssayResults root holding each collection's own Xml, imported under a wrapper
		/// element. Final choices are stored as indices, and -1 means none.
		/// </summary>
		public string Xml
		{
			get
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<AssayResults/>");
				
				// Sequencing primers
				if (sequencingPrimerRes != null)
				{
					XmlElement list = doc.CreateElement("SequencingPrimers");
					XmlDocument temp = new XmlDocument();
					temp.LoadXml(sequencingPrimerRes.Xml);
					list.AppendChild(doc.ImportNode(temp.DocumentElement, true));
					doc.DocumentElement.AppendChild(list);

					list = doc.CreateElement("FinalSequencingPrimerIndex");
					list.InnerText = sequencingPrimerRes.IndexOf(finalSequencingPrimer).ToString();
					doc.DocumentElement.AppendChild(list);
				}

				// PCR primers
				if (pcrPrimerRes != null)
				{
					XmlElement list = doc.CreateElement("PCRPrimers");
					XmlDocument temp = new XmlDocument();
					temp.LoadXml(pcrPrimerRes.Xml);
					list.AppendChild(doc.ImportNode(temp.DocumentElement, true));
					doc.DocumentElement.AppendChild(list);

					list = doc.CreateElement("FinalPCRPrimerIndex");
					list.InnerText = pcrPrimerRes.IndexOf(finalPCRPrimerPair).ToString();
					doc.DocumentElement.AppendChild(list);
				}
				
				// Primer combinations
				if (primerSetRes != null && pcrPrimerRes != null && sequencingPrimerRes != null)
				{
					XmlElement list = doc.CreateElement("PrimerCombinations");

					foreach (PrimerSet ps in primerSetRes)
					{
						PCRPrimerPair PCRpp = ps.PCRPrimers;
						int PCRpp_index = pcrPrimerRes.IndexOf(PCRpp);
						SequencingPrimer seq = ps.SequencingPrimer;
						int seq_index = sequencingPrimerRes.IndexOf(seq);

						// Sets whose primers cannot be found in the two lists are left out of
						// PrimerCombinations.
						if (PCRpp_index >= 0 && PCRpp_index < pcrPrimerRes.Count && seq_index >= 0 && seq_index < sequencingPrimerRes.Count)
						{
							XmlElement comb = doc.CreateElement("PrimerSet");
							XmlElement id = doc.CreateElement("Id");
							// A fixed culture's number format keeps the Id and Score text
							// independent of the current thread culture.
							System.Globalization.CultureInfo cinfo = new System.Globalization.CultureInfo(1033, false);
							id.InnerText = ps.Id.ToString(cinfo.NumberFormat);
							comb.AppendChild(id);

							// Save the total score for this primer set, could be used if another instance 
							// is unable to resolve the object model.
							XmlElement scoreElement = doc.CreateElement("Score");
							scoreElement.InnerText = ps.Score.ToString(cinfo.NumberFormat);
							comb.AppendChild(scoreElement);

							XmlElement pcrRef = doc.CreateElement("PCRPrimerIndex");
							pcrRef.InnerText = PCRpp_index.ToString();
							comb.AppendChild(pcrRef);
							XmlElement seqRef = doc.CreateElement("SequencingPrimerIndex");
							seqRef.InnerText = seq_index.ToString();
							comb.AppendChild(seqRef);

							list.AppendChild(comb);

							// The AnalysisStepResults element is written only when results exist.
							// The setter treats it as optional.
							if (ps.AnalysisResult.Count > 0)
							{
								XmlDocument temp = new XmlDocument();
								temp.LoadXml(ps.AnalysisResult.Xml);
								comb.AppendChild(doc.ImportNode(temp.DocumentElement, true));
							}					
						}
					}
					doc.DocumentElement.AppendChild(list);
					list = doc.CreateElement("InitialPrimerSetSortOrder");
					// GetHashCode of this enum value yields its integer value, which the setter
					// parses back with int.Parse.
					list.InnerText = PrimerSetSortOrder.GetHashCode().ToString();
					doc.DocumentElement.AppendChild(list);
					doc.DocumentElement.AppendChild(list);
					list = doc.CreateElement("FinalPrimerCombinationIndex");
					list.InnerText = primerSetRes.IndexOf(finalPrimerSet).ToString();
					doc.DocumentElement.AppendChild(list);
				}


				return doc.OuterXml;
			}
			// Each section replaces its collection only when present. A missing section leaves the
			// current collection in place. The primers read from XML get the Template property's
			// value, so Template must be set before this runs.
			set
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(value);

				XmlNode sequencing = doc.DocumentElement.SelectSingleNode("SequencingPrimers/PrimerCollection");
				XmlNode pcr = doc.DocumentElement.SelectSingleNode("PCRPrimers/PrimerCollection");
				XmlNode comb = doc.DocumentElement.SelectSingleNode("PrimerCombinations");
			
				if (sequencing != null)
				{
					sequencingPrimerRes = new PrimerCollection();

					// Get primer collection and fill in results
					foreach (XmlNode primerNode in sequencing.ChildNodes)
					{
						SequencingPrimer p = new SequencingPrimer(); // Unspecific sequencing primer
						p.Template = template;
						p.Xml = primerNode.OuterXml;
						sequencingPrimerRes.Add(p);
					}	

					// Enum.GetValues returns members ordered by value, so the last element is the
					// largest. Any stored sort order above it throws.
					Array arr = System.Enum.GetValues(typeof(SortOrder));
					int max = (int)arr.GetValue(arr.Length-1);

					int sortOrderValue = int.Parse(doc.DocumentElement.SelectSingleNode("InitialPrimerSetSortOrder").InnerText);
					if (sortOrderValue <= max)
					{
						initialPrimerSetSortOrder = (SortOrder)int.Parse(doc.DocumentElement.SelectSingleNode("InitialPrimerSetSortOrder").InnerText);
					}
					else
					{
						throw new NorlaroException("Illegal value of InitialPrimerSetSortOrder");
					}

					// Reading this and the sort order requires both elements to be present
					// whenever SequencingPrimers exists. Otherwise SelectSingleNode returns null
					// and reading InnerText throws.
					int index = int.Parse(doc.DocumentElement.SelectSingleNode("FinalSequencingPrimerIndex").InnerText);
					if (index >= 0 && index < sequencingPrimerRes.Count)
					{
						FinalSequencingPrimer = (SequencingPrimer)sequencingPrimerRes[index];
					}
					else
					{
						FinalSequencingPrimer = null;
					}
				}	

				if (pcr != null)
				{
					pcrPrimerRes = new PrimerCollection();
				
					// Get primer collection and fill in results
					foreach (XmlNode pair in pcr.ChildNodes)
					{
						// Each PrimerCollection child is one pair. Its primer nodes are recognised
						// by a name containing "ParsedSequence", and its analysis node by the
						// exact name "AnalysisStepResults".
						PCRPrimerPair pp = new PCRPrimerPair();	// No specific PCRPrimer, call constructor of PCRPrimerPair instead
						foreach(XmlNode pNode in pair.ChildNodes)
						{
							if(pNode.Name.IndexOf("ParsedSequence")!= -1)
							{
								PCRPrimer p = new PCRPrimer();
								p.Template = template;
								p.Xml = pNode.OuterXml;

								// Assign it to forward or reverse (depend on read information, not the node order)
								if(!p.Reverse)
								{
									pp.ForwardPrimer = p;
								}
								else
								{
									pp.ReversePrimer = p;
								}
							}
							else if (pNode.Name.Equals("AnalysisStepResults"))
							{
								pp.AnalysisResult.Xml = pNode.OuterXml;
							}
						}
						pcrPrimerRes.Add(pp);	
					}

					int index = int.Parse(doc.DocumentElement.SelectSingleNode("FinalPCRPrimerIndex").InnerText);
					if (index >= 0 && index < pcrPrimerRes.Count)
					{
						// The setter looks the pair up in pcrPrimerRes, which was replaced just
						// above.
						FinalPCRPrimer = (PCRPrimerPair)pcrPrimerRes[index];
					}
					else
					{
						FinalPCRPrimer = null;
					}
				}

				// Primer sets are rebuilt only when both primer lists are non-empty. Entries with
				// out-of-range indices are skipped.
				if (comb != null && pcrPrimerRes != null && sequencingPrimerRes != null && pcrPrimerRes.Count > 0 && sequencingPrimerRes.Count > 0)
				{
					primerSetRes = new PrimerCollection();

					foreach (XmlElement set in comb.ChildNodes)
					{
						int pcrIndex = int.Parse(set.SelectSingleNode("PCRPrimerIndex").InnerText);
						int seqIndex = int.Parse(set.SelectSingleNode("SequencingPrimerIndex").InnerText);

						if (pcrIndex >= 0 && pcrIndex < pcrPrimerRes.Count  && seqIndex >= 0 && seqIndex < sequencingPrimerRes.Count)
						{
							PrimerSet ps = new PrimerSet((PCRPrimerPair)pcrPrimerRes[pcrIndex], (SequencingPrimer)sequencingPrimerRes[seqIndex]);
							// The Id comes from the XML as written. The Score element written by
							// the getter is not read back.
							ps.Id = int.Parse(set.SelectSingleNode("Id").InnerText);
							XmlNode analysis  = set.SelectSingleNode("AnalysisStepResults");
							if (analysis != null)
							{
								ps.AnalysisResult.Xml = analysis.OuterXml;
							}
							primerSetRes.Add(ps);
						}
					}
					int index = int.Parse(doc.DocumentElement.SelectSingleNode("FinalPrimerCombinationIndex").InnerText);
					if (index >= 0 && index < primerSetRes.Count)
					{
						FinalPrimerSet = (PrimerSet)primerSetRes[index];
					}
					else if (primerSetRes.Count > 0)
					{
						FinalPrimerSet = null;
					}
				}
				else
				{ 
					FinalPrimerSet = null;
				}
			}
		}
		#endregion

		#region Primer access properties
		/// <summary>
		/// Assigns before type-checking, just as SetResults does. Final choices are not touched and
		/// no event fires, but NewAnalysis is set.
		/// </summary>
		public PrimerCollection SequencingPrimerResults // primerRes
		{
			get{ return sequencingPrimerRes; }
			set
			{ 
				sequencingPrimerRes = value; 
				if (sequencingPrimerRes != null)
				{
					#region Preconditions
					foreach (object o in value)
					{
						if (!(o is SequencingPrimer))
						{
							throw new Exception("Member of SequencingPrimerResults of wrong type");
						}
					}
					#endregion

				}
				NewAnalysis = true;
			}
		}

		public PrimerCollection PCRPrimerResults // pcrPrimerRes
		{
			get{ return pcrPrimerRes; }
			set
			{
			
				pcrPrimerRes = value; 
				if (pcrPrimerRes != null)
				{
					#region Preconditions
					foreach (object o in value)
					{
						if (!(o is PCRPrimerPair))
						{
							throw new Exception("Member of PCRPrimerResults of wrong type");
						}
					}
					#endregion

				}	
				NewAnalysis = true;
			}
		}

		/// <summary>
		/// WriteToStream uses this to lift the current filter and put it back.
		/// </summary>
		public PrimerCollection CombinationResults
		{
			get{ return primerSetRes; }
		}

		#endregion

		#region "FS, FP, FPS"
		/// <summary>
		/// A value not found in sequencingPrimerRes clears the choice without raising
		/// FinalSequencingPrimerChanged.
		/// </summary>
		public SequencingPrimer FinalSequencingPrimer
		{
			get{ return finalSequencingPrimer; }
			set
			{
				if (sequencingPrimerRes.IndexOf(value) >= 0)
				{
					finalSequencingPrimer = value; 
					if (FinalSequencingPrimerChanged != null)
					{
						FinalSequencingPrimerChanged(this, new EventArgs());
					}
				}
				else
				{
					finalSequencingPrimer = null;
				}
			}
		}

		public PCRPrimerPair FinalPCRPrimer
		{
			get{ return finalPCRPrimerPair; }
			set
			{
				if (pcrPrimerRes.IndexOf(value) >= 0)
				{
					finalPCRPrimerPair = value; 
					if (FinalPCRPrimerPairChanged != null)
					{
						FinalPCRPrimerPairChanged(this, new EventArgs());
					}
				}
				else
				{
					finalPCRPrimerPair = null;
				}
			}
		}

		/// <summary>
		/// The final sequencing primer and PCR pair are written to their fields directly, so their
		/// Changed events do not fire here. Only FinalPrimerSetChanged does.
		/// </summary>
		public PrimerSet FinalPrimerSet
		{
			get{ return finalPrimerSet;}
			set
			{
				// Update primers (sequencing and pcr) as well
				if (primerSetRes.IndexOf(value) >= 0)
				{
					finalPrimerSet = value; 

					//indexes of current sequencing primer and pcr primer pair in respective list
					int indexSeq = sequencingPrimerRes.IndexOf(finalPrimerSet.SequencingPrimer);
					int indexPCRPair = pcrPrimerRes.IndexOf(finalPrimerSet.PCRPrimers);

					if (indexSeq >= 0)
					{
						finalSequencingPrimer = (SequencingPrimer)sequencingPrimerRes[indexSeq];
					}

					if (indexPCRPair >= 0)
					{
						finalPCRPrimerPair = (PCRPrimerPair)pcrPrimerRes[indexPCRPair];
					}
				}
				else
				{
					finalPrimerSet = null;
				}

				if ( FinalPrimerSetChanged!= null)
				{
					FinalPrimerSetChanged(this, new EventArgs());
				}
			}
		}
		#endregion
		
		#region Information
		public bool NewAnalysis
		{
			get{ return newAnalysis; }
			set{ newAnalysis = value; }
		}

		/// <summary>
		/// A ScoreComparer supplies the order. Any other comparer type throws, and WriteToStream,
		/// which reads this property, then throws as well.
		/// </summary>
		public SortOrder PrimerSetSortOrder
		{
			get
			{
				// Whenever results were read (from serialized format). CurrentComparer of primerSetRes will always be null. 
				if (primerSetRes.CurrentComparer != null)
				{

					if (primerSetRes.CurrentComparer is ScoreComparer)
					{
					return ((ScoreComparer)primerSetRes.CurrentComparer).PrimerSetSortOrder;
					}
					else
					{
						throw new NorlaroException("Wrong type of IComparer in PrimerCollection");
					}
				}
				else
				{
					// The order when reading old format used the initial sort order parameter [Score/PenaltyPrimerTm...]
					return initialPrimerSetSortOrder;
				}
			}
		}
		#endregion
		#endregion
	}
	#endregion
}
