using System. Collections. Generic;
using System. Linq;
namespace XmlVifEditor
{
	// Used to build lists of ancestors for DataBundles.  Note that the entity relationship can
	// be more complealted than parent/child.  I.e. there can be identical items, so ancestors must
	// be considered, and if a bundle Id is repeated as an ancestor, the other ancestors should come
	// before the second occurance.
	public class AncestorBuilder
	{
		#region private_data
		/// <summary>
		/// For each field, this maps every ancestor id to whether that ancestor's own list was
		/// complete when it was recorded.
		/// </summary>
		private Dictionary< ValidatableId, ValidatableAncestors > Fields { get; }
		/// <summary>
		/// This is false until the fixed-point loop finishes and every validation check passes. It
		/// is set only in the constructor.
		/// </summary>
		public bool IsValid {get;}
		#endregion

		#region constructor
        public AncestorBuilder( Dictionary< ValidatableId, IDescendentBuilder> builders, List<DependencyGroupBuilder> dependencyGroups)
        {
            try
            {	App.StartLogOpenMode();
                IsValid = false;
                Fields = new Dictionary<ValidatableId, ValidatableAncestors>(builders.Count);

                var valModified = new Dictionary<ValidatableId, bool>(builders.Count);
                var previousAncestorCounts = new Dictionary<ValidatableId, int>(builders.Count);

                // Fields are added in key order. A parent that has not been added yet is recorded
                // as incomplete until the loop below revisits it.
                foreach (var id in builders.Keys)
                    AddNewField(id, builders);

                // Full ancestor trees have one repeating identical list (ordered by level), so every bundle
                // is an ancestor to some other bundle.  By a process of aggregation, that ancestor list can
                // be completely calculated
                var incompleteCount = Fields.Count(kvp => !kvp.Value.Complete);
                // valModified is still empty here, so modCount starts at 0. The do-while still
                // runs at least once.
                var modCount = valModified.Count;
                int passIncompleteCount;
                do
                {
                    passIncompleteCount = incompleteCount;
                    // reset the count of incomplete ancestors lists and count of changed counts
                    foreach(var id in builders.Keys)
					{
						// These counts are a snapshot at the start of the pass, so growth is
						// measured against this pass only.
						previousAncestorCounts[id] = Fields[id].Ancestors.Count;
						valModified[id] = false;
					}

                    // Search through fields to find fields that are ancestors to other fields.
                    // If an incomplete field is an ancestor to another, then still add its
                    // values, and fix it later if or when it becomes complete.
                    foreach (var id in builders.Keys)
                    {
                        foreach (var kvp in Fields)
                        {
                            // Does bundle with id have other field as an ancestor?
                            if (!Fields[id].GetAncestorIdList().Contains(kvp.Key))
                                continue;

                            // if so, and the other field ancestor complete, the bundled with id becomes complete...
                            Fields[id].Ancestors[kvp.Key] = Fields[kvp.Key].Complete;

                            // ...and add the other bundles ancestors to this one
                            AddAncestors(id, kvp.Value.GetAncestorIdList());
                        }
                    }

                    // If one field in a dependency group is listed as an ancestor, then all fields in the group are,
                    // so only allow fields in a group to be ancestors if all the others are also, and not
                    // the fields itself (because in a series, subsequent ones are ancestors to following ones).
                    // This has n^3 complexity = not very good, but these numbers are small and it is only done once
                    // per set of fields - once per program run, or possibly 2 or more times if userreload.

                    //
                    // An ancestor could've been assigned to a member of a dependency group
                    // before the whole group had been assigned
                    //
                    foreach (var id in builders.Keys)
                    {
                        foreach (var group in dependencyGroups)
                        {
                            foreach (var groupId in group.Ids)
                            {
								// For every group containing id, the ancestors of the other
								// members are merged in. CompareTo skips id itself, also among
								// those ancestors.
								if (group.Ids.Contains(id) && groupId.CompareTo(id) != 0)
									AddAncestors(id, Fields[groupId].GetAncestorIdList().FindAll(anc => anc.CompareTo(id) != 0));
						    }
                        }
                    }

                    // Now add groups to values -- from another pass or from earlier developments
                    foreach (var id in builders.Keys)
                    {
                        foreach (var group in dependencyGroups)
                        {
                            var hasAncestor = false;
                            foreach (var fldId in group.Ids)
                            {
                                // If any member of a group is an ancestor, the whole group is
                                // added, less id itself.
                                if (Fields[id].GetAncestorIdList().Contains(fldId))
                                    hasAncestor = true;
                            }
                            if (hasAncestor)
                                AddGroup(id, group.Ids);
                        }
                    }

                    // Count the number of incomplete entries and the number of changes to complete lists.
                    // also record field ancestor count as count of fields being changed
                    foreach (var id in builders.Keys)
                    {
                        // Since the Ancestors dictionary grows monotonically, if it hasn't changed
                        // in size, it hasn't changed content
                        if (Fields[id].Ancestors.Count <= previousAncestorCounts[id])
                            continue;

                        valModified[id] = true;
                        previousAncestorCounts[id] = Fields[id].Ancestors.Count;
                    }

                    // The loop stops in a pass where no list grew and no list became complete; a list
                    // that is still incomplete then is left to the validation below.
                    incompleteCount = Fields.Count(kvp => !kvp.Value.Complete);
                    modCount = valModified.Count(kvp => kvp.Value);

                } while (modCount > 0 || incompleteCount < passIncompleteCount);

                IsValid = ValidateMyself( incompleteCount, dependencyGroups );
            }
            finally
            {	App.StopLogOpenMode();		}
        }
		#endregion

		#region validate 
		//
		// Now that a collection of ancestors has been generated, validate it.
		//
		// Validation has 3 parts:
		//
		// Part 1: Did you end up with a complete set (is there a lineage (via an ancestor list) from 
		// every bundle type to USB Component Level)?
		//   Part 1.a: Is there an ancestor list for every bundle type?  (This could fail if the list of types
		//		utilized by the bundle builder objects is not complete.)
		//   Part 1.b: Is every ancestor list complete (does each have a lineage to USB Component Level).
		//
		// Part 2: Are the ancestor lists correctly nested?
		//  If azi is an ancestor of lio, all of the ancestors of asl are also ancestors of lio.
		//  e.g. if modi, lio and asl are ancestors for bundle plu, then
		//  anc( modi ) = lio, asl	anc( lio ) = asl  anc( asl ) = {  } therefore anc( plu ) = plu, azi, modi, lio, asl
		//  If this were not true, for example if lio has the ancestor ciz and azi does not, then you are
		//  looking up a field in the wrong set of ancestors
		//
		// Part 3: Are ancestors of a dependency group ordered correctly?
		//  I.e. if plu has the ancestors azi, modi, lio and bok, and frg has the ancestors modi, lio and bok,
		//  then frg must also have the ancestor plu (the failing case) because if you pick a field 
		//  out of the lineage of plu, you can end up getting it from the wrong place.
		//
	    private bool CheckAncestorNesting()
	    {
		    var ok = true;
		    // GetAncestors throws for an incomplete field, so this check relies on the
		    // completeness computed above.
		    foreach (var kvp in Fields)
		    {
				App.Log( $@"Checking Ancestors of {kvp.Key} field.", LogLevel.DebugLow, LogMsgBox.NoShow);
			    var ancestors = GetAncestors(kvp.Key);

			    foreach (var ancestorKey in ancestors)
			    {
				    var superAncestors = Fields[ancestorKey].GetAncestorIdList();
				    foreach (var superAncestorKey in superAncestors)
				    {
					    if (ancestors.Contains(superAncestorKey))
						    continue;
					    
						App.Log($"Ancestor nesting failure:\n  {superAncestorKey} is an ancestor of {ancestorKey} but is not an ancestor of {kvp.Key}.",
														LogLevel.Normal, LogMsgBox.NoShow);
					    ok = false;
				    }
			    }
		    }

		    return ok;
	    }

	    /// <summary>
	    /// This flags a field that has some, but not all, members of a group as ancestors. Only the
	    /// last such field in each group is named as the culprit.
	    /// </summary>
	    private bool CheckDependencyGroupDescendents(List<DependencyGroupBuilder> dependencyGroups)
	    {
		    var ok = true;
		    
			App.Log( $@"Checking that all descendents of a dependency group have the entire dependency group as ancestors.",
													LogLevel.Verbose, LogMsgBox.NoShow);
		    foreach ( var group in dependencyGroups)
		    {
			    var foundInAncestors = false;
			    var groupKeys = group.Ids;
			    string culprit = null;
			    foreach (var field in groupKeys)
			    {
				    foreach (var kvp in Fields)
				    {
					    if (!kvp.Value.GetAncestorIdList().Contains(field))
						    continue;
					    
					    foreach (var groupField in groupKeys)
					    {
						    if (kvp.Value.GetAncestorIdList().Contains(groupField))
							    continue;
						    
						    foundInAncestors = true;
						    culprit = kvp.Key.ToString();
					    }
		    		}
				}

				if (foundInAncestors)
				{
					App.Log( $"{culprit} field has ancestors in a dependency group, but does not have all of them.",
													LogLevel.Normal, LogMsgBox.NoShow);
					ok = false;
				}
		    }

		    return ok;
	    }

	    private bool CheckDependencyGroupMembers(List<DependencyGroupBuilder> dependencyGroups)
	    {
		    var ok = true;
			App.Log( $@"Checking that all members of a dependency group have the same ancestors.",
													LogLevel.Verbose, LogMsgBox.NoShow);
			foreach ( var group in dependencyGroups)
		    {
			    var groupKeys = group.Ids;
			    // Each group must hold at least one id, because its first member is the reference.
			    var key0 = groupKeys[0];
			    var anc0 = Fields[key0].Ancestors;

			    foreach (var field in groupKeys)
			    {
				    var differenceFound = false;
				    var ancX = Fields[field].Ancestors;

					// Equal counts, plus every key of the first list being present in the other,
					// means the two key sets are identical.
					if (anc0.Count != ancX.Count)
						differenceFound = true;
					else
					{
						foreach (var key in anc0.Keys)
						{
							if (!ancX.Keys.Contains(key))
							{
								differenceFound = true;
							    break;
							}
						}
					}

					if (differenceFound)
				    {
						App.Log( $@"  Ancestors of {field} are not identical to ancestors of {key0}.",
													LogLevel.Normal, LogMsgBox.NoShow);
						ok = false;
					}
			    }
		    }

		    return ok;
	    }

	    // If any one of these tests fail, return false, but do all three tests (log all errors).
	    private bool ValidateMyself(int incompleteCount, List<DependencyGroupBuilder> dependencyGroups )
	    {
		    bool isComplete = true;

			// For example, a count of 1 logs "1 field has an incomplete ancestor list."
			App.Log( $"{incompleteCount} field{(incompleteCount == 1 ? " has an" : "s have")} incomplete ancestor list{(incompleteCount == 1 ? "" : "s")}.",
																	LogLevel.Normal, LogMsgBox.NoShow);

		    foreach (var kvp in Fields)
		    {
			    if (kvp.Value.Complete)
				    continue;
				
				App.Log( $@"   {kvp.Key} has an incomplete ancestor list.", LogLevel.Normal, LogMsgBox.NoShow);
				isComplete = false;
		    }

		    // All checks run without short-circuiting, so every failure gets logged.
		    var nestingOk = CheckAncestorNesting();

            var dependencyMembersOk = CheckDependencyGroupMembers(dependencyGroups);
		    var dependencyDescendentsOk = CheckDependencyGroupDescendents(dependencyGroups);

		    return isComplete && nestingOk && dependencyMembersOk && dependencyDescendentsOk;
        }
		#endregion

		#region helpers
		public List<ValidatableId> GetAncestors( ValidatableId id )
		{
			try
			{
				// The exception is logged here and then rethrown to the caller.
				if (!Fields.ContainsKey(id))
					throw new VIFEditNoFieldException($"Field {id} does not exist.");

				if (!Fields[id].Complete)
					throw new VIFEditBadArgumentsException(
															$"Ancestors of field {id} not fully calculated.");

				// The order follows dictionary enumeration, not level order.
				var ancestors	= new List<ValidatableId>();
				foreach (var valId in Fields[id].Ancestors.Keys)
					ancestors.Add(valId);

				return ancestors;
			}
			catch ( System.Exception ex )
			{
				App.Log(ex, LogLevel.Normal, LogMsgBox.NoShow );
				throw;
			} 
		}

		private void AddNewField( ValidatableId id, Dictionary< ValidatableId, IDescendentBuilder> builders)
		{
			if (Fields.ContainsKey(id))
				throw new VIFEditBadArgumentsException( $"Attempting to add field {id} which already exists.");

			// Null Parents means a root field: it has no ancestors and is complete immediately.
			var parents	= builders[id].Parents;
			Dictionary<ValidatableId, bool> parentDict = null;

			if (parents != null)
			{
				// Create a list of parents for the field, initially incomplete
				parentDict = new Dictionary<ValidatableId, bool>();
				foreach (var par in parents)
				{
					// A parent that has not been added yet is marked incomplete; the loop later
					// refreshes this flag.
					if (Fields.ContainsKey(par))
						parentDict[par] = Fields[par].Complete;
					else
						parentDict[par] = false;
				}
			}

			// Create the field entry with the parent list just created and the ancestors of the parents
			Fields[id] = new ValidatableAncestors( id, parentDict );

			// Generate the list of field ancestors
			Fields[id].Ancestors = GenerateAncestors(Fields[id]);

			// Mark this field as complete
			Fields[id].SetComplete();
		}

		// Create a new ancestor dictionary, which is the sum of the parent ancestors and the parents themselves
		private Dictionary<ValidatableId, bool>GenerateAncestors(ValidatableAncestors field)
		{
			var ancestors = new Dictionary<ValidatableId, bool>();

			// At this point field.Ancestors holds only the immediate parents.
			foreach (var kvpUp in field.Ancestors)
			{	// for all immediate ancestors (often empty, but 1st time there is 1)
				ancestors[kvpUp.Key] = kvpUp.Value;
					// if parent exists, fold parent dictionary into field dictionary
				if (!Fields.ContainsKey(kvpUp.Key))
					continue;
				
				// if parent exists, add its ancestors to to ours
				foreach (var kvpAnc in Fields[kvpUp.Key].Ancestors)
				{
					// An entry already present is kept, so a parent's own flag is not overwritten
					// by a flag inherited from its ancestors.
					if (ancestors.ContainsKey(kvpAnc.Key))
						continue;
					ancestors[kvpAnc.Key] = kvpAnc.Value;
				}
			}
			return ancestors;
		}

		private void AddGroup( ValidatableId id, List<ValidatableId> groupIds)
		{
			// A null group still re-evaluates completeness below.
			if (groupIds != null)
			{
				var groupNotComplete = new Dictionary<ValidatableId, bool>();
				foreach (var aid in groupIds)
					if (aid.CompareTo(id) != 0)
						groupNotComplete[aid] = Fields[aid].Complete;

				Fields[id].AddAncestors(groupNotComplete);

				var newAncestors = new Dictionary<ValidatableId, bool>();
				// Every flag is refreshed from the current state, so ancestors that became
				// complete since they were recorded now count as complete.
				foreach (var kvp in Fields[id].Ancestors)
					newAncestors[kvp.Key] = Fields[kvp.Key].Complete;

				Fields[id].Ancestors = newAncestors;
			}

			Fields[id].SetComplete();
		}

		private void AddAncestors( ValidatableId id, List<ValidatableId> ancestors, HashSet<ValidatableId> visited = null)
		{
			if (ancestors != null && ancestors.Count > 0)
			{	// Get incompleteness of ancestor of ancestors
				var incomplete = new Dictionary<ValidatableId, bool>();
				foreach (var anc in ancestors)
					incomplete[anc] = Fields[anc].Complete;

				// The self-check looks at id's set before the new ancestors are merged. Logging
				// with Throw aborts construction.
				if (Fields[id].Ancestors.ContainsKey(id))
					App.Log(new VIFEditDuplicateFieldException(
								$"Circular Definition: ValidatableItem {id} contains itself as an item."
										), null,  "Field Dependency Error", LogLevel.Normal, LogMsgBox.Show, HandleException.Throw);
				
				Fields[id].AddAncestors(incomplete);

				// fold the ancestors of all ancestors into the set, each ancestor once, so a cycle
				// among them ends
				visited = visited ?? new HashSet<ValidatableId>();
				foreach (var anc in ancestors)
					if (visited.Add(anc))
						AddAncestors(id, Fields[anc].GetAncestorIdList(), visited);
			}

			Fields[id].SetComplete();
		}
		#endregion

		private class ValidatableAncestors
		{
            public ValidatableId Field { get; }
			public bool Complete { get; private set; }
			public Dictionary<ValidatableId, bool> Ancestors { get; set; }

			private static readonly System.Func<KeyValuePair<ValidatableId, bool>, bool> IsNotComplete = (kvp) => !kvp.Value;

			public ValidatableAncestors( ValidatableId id
										, Dictionary< ValidatableId, bool> parents = null
										, List< ValidatableId > dependencyGroup = null)	
			{
				Field = id;
				// The passed dictionary is used directly rather than copied, so later changes to
				// Ancestors also change it.
				Ancestors = parents ?? new Dictionary<ValidatableId, bool>();
				// ancestors exist but are not field complete
				Complete = (Ancestors.Count(IsNotComplete) == 0);
			}

			public void AddAncestors(Dictionary<ValidatableId, bool> ancestors)
			{
				foreach (var kvp in ancestors)
					Ancestors[kvp.Key] = kvp.Value;
			}

			public List<ValidatableId> GetAncestorIdList()
			{
				var ancestorList = new List<ValidatableId>();
				foreach (var kvp in Ancestors)
					ancestorList.Add(kvp.Key);

				return ancestorList;
			}

			public void SetComplete()
			{
				// A field is complete only when every recorded ancestor flag is true; an empty set
				// counts as complete.
				Complete = ( Ancestors.Count(IsNotComplete) == 0 );
			}
		}
	} // ~class AncestorBuilder
} // ~namespace
