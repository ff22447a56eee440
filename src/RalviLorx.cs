/*
 * Keeps sorted integer keys, each with an optional ascending list of integer values, in a 2-3
 * tree: leaves hold the keys, and inner nodes hold only the smallest key of their middle and right
 * subtrees. int.MinValue stands for 'none' throughout, for keys, separators and values. An insert
 * goes down to the parent of the leaves and adds a leaf there or splits that node; a split hands a
 * new sibling and its smallest key back up, and the root gains a level when it splits. A removal
 * hands an underflow flag back up; the parent then borrows from or merges with a neighbour, and
 * the root loses a level when it is left with one child. Alongside the tree sit small rectangle
 * and point structs, a license and trial checker that keeps its state in the current user's
 * registry and compares a decoded license number with a value taken from the system folder's
 * creation time, and a selector that picks the largest usable part that fits the space.
 */
using System;

[System.Runtime.InteropServices.ComVisible(false)]
public sealed class SortedIntTree
{
    /// <summary>
    /// A node is either a leaf, holding Key and its values, or an inner node with up to three
    /// children. SecondKey and ThirdKey are the smallest keys under Middle and Right. A node counts
    /// as a leaf exactly when Left is null.
    /// </summary>
    sealed class Node
    {
        /// <summary>
        /// The key a leaf stands for. On an inner node it keeps whatever it held before the node
        /// gained children, and the search methods do not read it.
        /// </summary>
        public int Key = int.MinValue;

        /// <summary>
        /// Smallest key in the Middle subtree, used as the boundary between Left and Middle;
        /// int.MinValue when there is no Middle.
        /// </summary>
        public int SecondKey = int.MinValue;

        /// <summary>
        /// Smallest key in the Right subtree; int.MinValue while the node has only two children.
        /// </summary>
        public int ThirdKey = int.MinValue;

        /// <summary>
        /// Children in ascending key order: keys under Left are below SecondKey, keys under Middle
        /// run from SecondKey up to below ThirdKey, and Right holds the rest.
        /// </summary>
        public Node Left;

        public Node Middle;

        public Node Right;
        /// <summary>
        /// Values attached to a leaf's key, kept ascending with duplicates allowed; it stays null
        /// for a key added without a value.
        /// </summary>
        IntList values;

        /// <summary>
        /// Creates a node without a value list. It is used for fresh inner nodes, where the key
        /// passed is int.MinValue, and for clones.
        /// </summary>
        public Node(int key)
        {
            Key = key;
        }

        /// <summary>
        /// Creates a leaf. A value of int.MinValue means the key carries no value, so no list is
        /// made.
        /// </summary>
        public Node(int key, int value)
        {
            Key = key;
            if (value != int.MinValue)
            {
                values = new IntList();
                InsertValue(value);
            }
        }

        /// <summary>
        /// Insertion-sorts value into the list: it goes before the first larger entry, so an equal
        /// value lands after the existing ones. Example: [2, 5] plus 3 becomes [2, 3, 5], and plus
        /// 5 becomes [2, 5, 5]. Cost is linear in the list length.
        /// </summary>
        void InsertValue(int value)
        {
            if (values == null)
                values = new IntList();
            for (int i = 0; i < values.GetCount(); i++)
            {
                if (values.Get(i) > value)
                {
                    values.Insert(i, value);
                    return;
                }
            }
            values.Add(value);
        }

        /// <summary>
        /// Removes one value from a leaf and reports in isEmpty whether the leaf should be dropped.
        /// A specific value removes its first match; if there is no match nothing is removed and
        /// int.MinValue is returned. int.MinValue as the value removes the smallest entry. A leaf
        /// with no list or an empty list reports empty whatever value is asked for, so a key added
        /// without values is removed whole.
        /// </summary>
        public int RemoveFromKeys(int value, out bool isEmpty)
        {
            int removed = int.MinValue;
            if (values != null && values.GetCount() > 0)
            {
                if (value != int.MinValue)
                {
                    removed = int.MinValue;
                    for (int i = 0; i < values.GetCount(); i++)
                    {
                        if (values.Get(i) == value)
                        {
                            removed = value;
                            values.RemoveAt(i);
                            break;
                        }
                    }
                }
                else
                {
                    removed = values.Get(0);
                    values.RemoveAt(0);
                }
                // Computed after the removal, so a value that matched nothing leaves isEmpty false
                // as long as entries remain.
                isEmpty = (values.GetCount() == 0);
            }
            else
            {
                isEmpty = true;
            }
            return removed;
        }

        /// <summary>
        /// Inner nodes built by insertion always get Left first, so a null Left marks a leaf.
        /// </summary>
        public bool IsLeaf()
        {
            return Left == null;
        }

        public bool HasRightChild()
        {
            return Right != null;
        }

        /// <summary>
        /// Walks down by comparing with the separators and tests equality only at the leaf reached.
        /// Example: with SecondKey 20 and ThirdKey 40, key 25 goes to Middle and key 40 goes to
        /// Right.
        /// </summary>
        bool Find(int key)
        {
            bool result;
            if (IsLeaf())
            {
                result = (Key == key);
            }
            else
            {
                // A key below SecondKey can only lie under Left.
                if (key < SecondKey)
                {
                    result = Left.Find(key);
                }
                else
                {
                    // In a two-child node, anything from SecondKey up lies under Middle.
                    if (Right != null)
                    {
                        if (key >= SecondKey && key < ThirdKey)
                        {
                            result = Middle.Find(key);
                        }
                        else
                        {
                            result = Right.Find(key);
                        }
                    }
                    else
                    {
                        result = Middle.Find(key);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a new leaf to a node that has fewer than three children, keeping the children in
        /// order, then refreshes SecondKey and ThirdKey from the children's keys. lowKey is set to
        /// the new key only when the leaf becomes the first child, which tells the caller that the
        /// subtree's minimum changed. splitKey stays int.MinValue because nothing splits.
        /// </summary>
        void AddChild(int key, int value, out int lowKey, out int splitKey)
        {
            lowKey = int.MinValue;
            splitKey = int.MinValue;
            SortedIntTree.Node node = new SortedIntTree.Node(key, value);
            if (Left == null)
            {
                Left = node;
                lowKey = key;
            }
            else
            {
                // New smallest key: each existing child shifts one place to the right.
                if (Left.Key > key)
                {
                    Right = Middle;
                    Middle = Left;
                    Left = node;
                    lowKey = key;
                }
                else
                {
                    // The key lies above Left, so it goes before Middle if smaller, or after it as
                    // Right otherwise.
                    if (Middle != null)
                    {
                        if (Middle.Key > key)
                        {
                            Right = Middle;
                            Middle = node;
                        }
                        else
                        {
                            Right = node;
                        }
                    }
                    else
                    {
                        Middle = node;
                    }
                }
                // For a node whose children are leaves, the separators are simply the keys of
                // Middle and Right.
                if (Middle != null)
                {
                    SecondKey = Middle.Key;
                }
                else
                {
                    SecondKey = int.MinValue;
                }
                if (Right != null)
                {
                    ThirdKey = Right.Key;
                }
                else
                {
                    ThirdKey = int.MinValue;
                }
            }
        }

        /// <summary>
        /// Runs on a node that already holds three leaves when a fourth, distinct key arrives. The
        /// four leaves are split two and two: this node keeps the lower pair and the returned
        /// sibling takes the upper pair. lowKey is this node's smallest key, and splitKey is the
        /// sibling's smallest key, which the parent uses as the separator. Example: leaves 10, 20,
        /// 30 plus 25 leave 10 and 20 here and give the sibling 25 and 30, with splitKey 25.
        /// </summary>
        SortedIntTree.Node SplitWithChild(int key, int value, out int lowKey, out int splitKey)
        {
            SortedIntTree.Node sibling = new SortedIntTree.Node(int.MinValue);
            SortedIntTree.Node node = new SortedIntTree.Node(key, value);
            if (key < Left.Key)
            {
                sibling.Left = Middle;
                sibling.Middle = Right;
                Middle = Left;
                Left = node;
            }
            else
            {
                // The strict comparisons rely on InsertIntoChildren having already handled a key
                // equal to an existing leaf.
                if (key > Left.Key && key < Middle.Key)
                {
                    sibling.Left = Middle;
                    sibling.Middle = Right;
                    Middle = node;
                }
                else
                {
                    if (key > Middle.Key && key < Right.Key)
                    {
                        sibling.Left = node;
                        sibling.Middle = Right;
                    }
                    else
                    {
                        // The key is above every existing leaf, so the new leaf becomes the
                        // sibling's second child.
                        sibling.Left = Right;
                        sibling.Middle = node;
                    }
                }
            }
            // This node now has exactly two children, so the third slot is cleared and the
            // separators are reset from the children that remain.
            Right = null;
            ThirdKey = int.MinValue;
            SecondKey = Middle.Key;
            sibling.SecondKey = sibling.Middle.Key;
            lowKey = Left.Key;
            splitKey = sibling.Left.Key;
            return sibling;
        }

        /// <summary>
        /// Inserts into a node whose children are leaves. A key equal to an existing child only
        /// gains the value, if one is given, and nothing else changes. A new key is added in place
        /// when there is room, or splits the node when all three slots are full; in that case the
        /// new sibling is returned. A null return means no split.
        /// </summary>
        SortedIntTree.Node InsertIntoChildren(int key, int value, out int lowKey, out int splitKey)
        {
            lowKey = int.MinValue;
            splitKey = int.MinValue;
            SortedIntTree.Node result;
            // For leaf children, SecondKey and ThirdKey equal the keys of Middle and Right, so the
            // separators double as equality tests here.
            if (Left != null && Left.Key == key)
            {
                if (value != int.MinValue)
                {
                    Left.InsertValue(value);
                }
                result = null;
            }
            else
            {
                if (SecondKey == key)
                {
                    if (value != int.MinValue)
                    {
                        Middle.InsertValue(value);
                    }
                    result = null;
                }
                else
                {
                    if (ThirdKey == key)
                    {
                        if (value != int.MinValue)
                        {
                            Right.InsertValue(value);
                        }
                        result = null;
                    }
                    else
                    {
                        if (HasRightChild())
                        {
                            result = SplitWithChild(key, value, out lowKey, out splitKey);
                        }
                        else
                        {
                            AddChild(key, value, out lowKey, out splitKey);
                            result = null;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies a leaf's key and values into a new leaf with its own IntList. Insert uses it to
        /// move a leaf root's contents down one level before that node becomes an inner node.
        /// </summary>
        public SortedIntTree.Node CloneNode()
        {
            SortedIntTree.Node node = new SortedIntTree.Node(Key);
            if (values != null)
            {
                node.values = new IntList();
                node.values.CopyFrom(values);
            }
            return node;
        }

        /// <summary>
        /// Recursive insertion that returns a new right sibling when this node splits, or null
        /// otherwise. On return, lowKey (when not int.MinValue) is the subtree's new smallest key,
        /// and splitKey is the smallest key under the returned sibling. The leaf branch is reached
        /// only at the root, where a different key turns the root into an inner node with two leaf
        /// children.
        /// </summary>
        public SortedIntTree.Node Insert(int key, int value, out int lowKey, out int splitKey)
        {
            SortedIntTree.Node result;
            if (IsLeaf())
            {
                if (Key != key)
                {
                    // The current leaf content becomes the first child, and the new key then joins
                    // through the normal child insertion, which also sets the separators.
                    Left = CloneNode();
                    InsertIntoChildren(key, value, out lowKey, out splitKey);
                }
                else
                {
                    if (value != int.MinValue)
                    {
                        InsertValue(value);
                    }
                    // Both outputs carry the matched key; no split follows, so AddPair ignores
                    // them.
                    lowKey = Key;
                    splitKey = Key;
                }
                result = null;
            }
            else
            {
                // The children are leaves, so the insert is handled here without recursing
                // further.
                if (Left.IsLeaf())
                {
                    result = InsertIntoChildren(key, value, out lowKey, out splitKey);
                }
                else
                {
                    SortedIntTree.Node child = null;
                    int childIndex = ChildIndexOf(key);
                    if (childIndex == 1)
                    {
                        // A new minimum under Left is also this node's minimum, so lowKey is
                        // passed up unchanged.
                        child = Left.Insert(key, value, out lowKey, out splitKey);
                    }
                    else
                    {
                        if (childIndex == 2)
                        {
                            child = Middle.Insert(key, value, out lowKey, out splitKey);

                            // The Middle subtree's minimum changed, so its separator is updated
                            // here. The change is not passed further up, because this node's own
                            // minimum lies under Left.
                            if (lowKey != int.MinValue)
                            {
                                SecondKey = lowKey;
                                lowKey = int.MinValue;
                            }
                        }
                        else
                        {
                            child = Right.Insert(key, value, out lowKey, out splitKey);

                            // The same update as for Middle, applied to ThirdKey.
                            if (lowKey != int.MinValue)
                            {
                                ThirdKey = lowKey;
                                lowKey = int.MinValue;
                            }
                        }
                    }
                    if (child == null)
                    {
                        result = null;
                    }
                    else
                    {
                        // There is room for the sibling, so it is placed right after the child
                        // that split. Example: SecondKey 50 and a split from Left with splitKey 20
                        // give Left, the new child, then the old Middle as Right with ThirdKey 50.
                        if (Right == null)
                        {
                            if (SecondKey > splitKey)
                            {
                                Right = Middle;
                                ThirdKey = SecondKey;
                                Middle = child;
                                SecondKey = splitKey;
                            }
                            else
                            {
                                Right = child;
                                ThirdKey = splitKey;
                            }
                            result = null;
                        }
                        else
                        {
                            // Full node: the four children are shared two and two with a new
                            // sibling, and splitKey is rewritten to the smallest key under that
                            // sibling so the parent can use it as the separator.
                            SortedIntTree.Node sibling = new SortedIntTree.Node(int.MinValue);
                            lowKey = int.MinValue;
                            // The split came from Left. This node keeps Left and the new child,
                            // and the old SecondKey is the boundary handed up.
                            if (SecondKey > splitKey)
                            {
                                sibling.Left = Middle;
                                sibling.Middle = Right;
                                sibling.SecondKey = ThirdKey;
                                Middle = child;
                                int oldSecondKey = SecondKey;
                                SecondKey = splitKey;
                                splitKey = oldSecondKey;
                            }
                            else
                            {
                                // The split came from Middle. The new child starts the sibling, so
                                // splitKey is already the sibling's smallest key.
                                if (ThirdKey > splitKey)
                                {
                                    sibling.Left = child;
                                    sibling.Middle = Right;
                                    sibling.SecondKey = ThirdKey;
                                }
                                else
                                {
                                    // The split came from Right, so the old ThirdKey is the
                                    // sibling's smallest key.
                                    sibling.Left = Right;
                                    sibling.Middle = child;
                                    sibling.SecondKey = splitKey;
                                    splitKey = ThirdKey;
                                }
                            }
                            Right = null;
                            ThirdKey = int.MinValue;
                            result = sibling;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes from a node with three leaf children. If the affected leaf empties, the children
        /// after it shift left and the node keeps two, so no underflow can arise here. lowKey
        /// reports the node's smallest key after the removal, whether or not it changed. The return
        /// is the removed value, or int.MinValue.
        /// </summary>
        int RemoveFromThreeChildren(int key, int value, out int lowKey)
        {
            lowKey = Left.Key;
            bool emptied = false;
            int result = int.MinValue;
            if (Left.Key == key)
            {
                result = Left.RemoveFromKeys(value, out emptied);
                if (emptied)
                {
                    Left = Middle;
                    Middle = Right;
                }
            }
            else
            {
                if (Middle.Key == key)
                {
                    result = Middle.RemoveFromKeys(value, out emptied);
                    if (emptied)
                    {
                        Middle = Right;
                    }
                }
                else
                {
                    if (Right.Key == key)
                    {
                        result = Right.RemoveFromKeys(value, out emptied);
                    }
                }
            }
            // Shared tidy-up: whichever leaf emptied, the Right slot is now the empty one.
            if (emptied)
            {
                Right = null;
                ThirdKey = int.MinValue;
                SecondKey = Middle.Key;
                lowKey = Left.Key;
            }
            return result;
        }

        /// <summary>
        /// Removes from a node with two leaf children. Returns true when a leaf emptied, which
        /// leaves this node with a single child under Left and Middle null; the caller treats that
        /// as underflow. removed carries the value taken out.
        /// </summary>
        bool RemoveFromTwoChildren(int key, int value, out int lowKey, out int removed)
        {
            lowKey = Left.Key;
            bool emptied = false;
            removed = int.MinValue;
            if (Left.Key == key)
            {
                removed = Left.RemoveFromKeys(value, out emptied);
                if (emptied)
                {
                    Left = Middle;
                }
            }
            else
            {
                if (Middle.Key == key)
                {
                    removed = Middle.RemoveFromKeys(value, out emptied);
                }
            }
            if (emptied)
            {
                Middle = null;
                SecondKey = int.MinValue;
                lowKey = Left.Key;
            }
            return emptied;
        }

        /// <summary>
        /// Picks the two-child or three-child removal; only the two-child case can underflow.
        /// </summary>
        int RemoveLeafChild(int key, int value, out int lowKey, out bool underflow)
        {
            lowKey = int.MinValue;
            underflow = false;
            int result = int.MinValue;
            if (!HasRightChild())
            {
                if (RemoveFromTwoChildren(key, value, out lowKey, out result))
                {
                    underflow = true;
                }
            }
            else
            {
                result = RemoveFromThreeChildren(key, value, out lowKey);
            }
            return result;
        }

        /// <summary>
        /// Repairs an underflow between two adjacent siblings, where one has been reduced to a
        /// single child under Left. separator is the parent's key between them, the smallest key
        /// under right. If the other sibling has two children, the lone child is merged into it and
        /// merged is set so the caller drops right. If it has three, one child is borrowed and
        /// separator moves to the new boundary.
        /// </summary>
        void Rebalance(SortedIntTree.Node left, SortedIntTree.Node right, ref int separator, out bool merged)
        {
            merged = false;
            // It is left that underflowed, because a left sibling that kept at least two children
            // has Middle set.
            if (left.Middle == null)
            {
                if (right.Right == null)
                {
                    merged = true;
                    left.Middle = right.Left;
                    left.SecondKey = separator;
                    left.Right = right.Middle;
                    left.ThirdKey = right.SecondKey;
                }
                else
                {
                    // Borrow from right: right's first child moves to the end of left, and right's
                    // old SecondKey becomes the new boundary. Example: left holds A, and right
                    // holds B, C, D with separator b and right separators c and d. Afterwards left
                    // holds A, B with SecondKey b, right holds C, D with SecondKey d, and
                    // separator is c.
                    left.Middle = right.Left;
                    left.SecondKey = separator;
                    right.Left = right.Middle;
                    separator = right.SecondKey;
                    right.Middle = right.Right;
                    right.SecondKey = right.ThirdKey;
                    right.Right = null;
                    right.ThirdKey = int.MinValue;
                }
            }
            else
            {
                // Right underflowed, and its single child is appended to left as a third child
                // when there is room.
                if (left.Right == null)
                {
                    merged = true;
                    left.Right = right.Left;
                    left.ThirdKey = separator;
                }
                else
                {
                    // Borrow from left: left's last child becomes right's first, the old separator
                    // becomes right's SecondKey, and left's old ThirdKey is the new boundary.
                    right.Middle = right.Left;
                    right.SecondKey = separator;
                    right.Left = left.Right;
                    separator = left.ThirdKey;
                    left.Right = null;
                    left.ThirdKey = int.MinValue;
                }
            }
        }

        /// <summary>
        /// Returns 1, 2 or 3 for the child whose key range holds key. Example: with SecondKey 20
        /// and ThirdKey 40, key 5 gives 1, key 25 gives 2, and 40 or more gives 3. In a two-child
        /// node anything from SecondKey up gives 2.
        /// </summary>
        int ChildIndexOf(int key)
        {
            int index = 1;
            if (Right != null)
            {
                if (key >= SecondKey && key < ThirdKey && Middle != null)
                {
                    index = 2;
                }
                else
                {
                    if (key >= ThirdKey)
                    {
                        index = 3;
                    }
                }
            }
            else
            {
                if (key >= SecondKey && Middle != null)
                {
                    index = 2;
                }
            }
            return index;
        }

        /// <summary>
        /// Recursive removal for inner nodes; the caller handles a leaf root. underflow is true
        /// when this node is left with only one child. lowKey, when not int.MinValue, is the
        /// subtree's smallest key after the removal, and it is passed up only after a descent
        /// through Left or a removal at the leaf level. Returns the removed value, or int.MinValue.
        /// </summary>
        public int Remove(int key, int value, out int lowKey, out bool underflow)
        {
            lowKey = int.MinValue;
            underflow = false;
            int result;
            if (Left.IsLeaf())
            {
                result = RemoveLeafChild(key, value, out lowKey, out underflow);
            }
            else
            {
                bool merged = false;
                int removed = int.MinValue;
                int childIndex = ChildIndexOf(key);
                if (childIndex == 1)
                {
                    removed = Left.Remove(key, value, out lowKey, out underflow);
                    if (underflow)
                    {
                        // Left underflowed, so it borrows from or merges with Middle; after a
                        // merge, the old Right slides into Middle.
                        Rebalance(Left, Middle, ref SecondKey, out merged);
                        if (merged)
                        {
                            Middle = Right;
                            SecondKey = ThirdKey;
                        }
                    }
                }
                else
                {
                    if (childIndex == 2)
                    {
                        removed = Middle.Remove(key, value, out lowKey, out underflow);
                        // SecondKey must hold the new boundary before Rebalance reads it as the
                        // separator.
                        if (lowKey != int.MinValue)
                        {
                            SecondKey = lowKey;
                        }
                        if (underflow)
                        {
                            Rebalance(Left, Middle, ref SecondKey, out merged);
                            if (merged)
                            {
                                Middle = Right;
                                SecondKey = ThirdKey;
                            }
                        }
                        lowKey = int.MinValue;
                    }
                    else
                    {
                        removed = Right.Remove(key, value, out lowKey, out underflow);
                        if (lowKey != int.MinValue)
                        {
                            ThirdKey = lowKey;
                        }
                        if (underflow)
                        {
                            // Only Middle can help a Right that underflowed; a merge is completed
                            // below by clearing Right.
                            Rebalance(Middle, Right, ref ThirdKey, out merged);
                        }
                        lowKey = int.MinValue;
                    }
                }
                // A merge has shifted the children left, so the last slot is now empty.
                if (merged)
                {
                    Right = null;
                    ThirdKey = int.MinValue;
                }
                // This node underflows when a merge leaves it with a single child, which happens
                // only if it had two children before.
                underflow = (Middle == null);
                result = removed;
            }
            return result;
        }

        public bool Contains(int key)
        {
            return Find(key);
        }

        /// <summary>
        /// Returns the greatest key not above key, or int.MinValue if there is none. No fallback to
        /// another subtree is needed: when key is at least a separator, that separator's own key is
        /// a candidate, so the answer lies in the chosen subtree. Example: with leaves 10, 20, 30,
        /// key 25 reaches leaf 20 and returns 20, while key 5 reaches leaf 10 and returns
        /// int.MinValue.
        /// </summary>
        public int FloorKey(int key)
        {
            int result;
            if (IsLeaf())
            {
                if (key >= Key)
                {
                    result = Key;
                }
                else
                {
                    result = int.MinValue;
                }
            }
            else
            {
                if (key < SecondKey)
                {
                    result = Left.FloorKey(key);
                }
                else
                {
                    if (Right != null)
                    {
                        if (key >= SecondKey && key < ThirdKey)
                        {
                            result = Middle.FloorKey(key);
                        }
                        else
                        {
                            result = Right.FloorKey(key);
                        }
                    }
                    else
                    {
                        result = Middle.FloorKey(key);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The same search as FloorKey, also returning the smallest value stored with the found
        /// key; value is int.MinValue when the key has no values or nothing is found.
        /// </summary>
        public int FloorKeyWithNext(int key, out int value)
        {
            int result;
            if (IsLeaf())
            {
                value = int.MinValue;
                if (key >= Key)
                {
                    if (values != null && values.GetCount() > 0)
                    {
                        value = values.Get(0);
                    }
                    result = Key;
                }
                else
                {
                    result = int.MinValue;
                }
            }
            else
            {
                if (key < SecondKey)
                {
                    result = Left.FloorKeyWithNext(key, out value);
                }
                else
                {
                    if (Right != null)
                    {
                        if (key >= SecondKey && key < ThirdKey)
                        {
                            result = Middle.FloorKeyWithNext(key, out value);
                        }
                        else
                        {
                            result = Right.FloorKeyWithNext(key, out value);
                        }
                    }
                    else
                    {
                        result = Middle.FloorKeyWithNext(key, out value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the smallest key not below key, or int.MinValue if there is none. The subtree
        /// picked by the separators may hold only smaller keys, so an int.MinValue from it falls
        /// back to the next subtree, whose ceiling is then its smallest key. Example: leaves 10 and
        /// 20 with key 15 fail on 10 and return 20 from Middle. A miss in the last subtree is
        /// passed up for the parent's fallback.
        /// </summary>
        public int CeilingKey(int key)
        {
            int result;
            if (IsLeaf())
            {
                if (Key >= key)
                {
                    result = Key;
                }
                else
                {
                    result = int.MinValue;
                }
            }
            else
            {
                if (key < SecondKey)
                {
                    int leftCeiling = Left.CeilingKey(key);
                    if (leftCeiling == int.MinValue)
                    {
                        result = Middle.CeilingKey(key);
                    }
                    else
                    {
                        result = leftCeiling;
                    }
                }
                else
                {
                    if (Right != null)
                    {
                        if (key >= SecondKey && key < ThirdKey)
                        {
                            int middleCeiling = Middle.CeilingKey(key);
                            if (middleCeiling == int.MinValue)
                            {
                                result = Right.CeilingKey(key);
                            }
                            else
                            {
                                result = middleCeiling;
                            }
                        }
                        else
                        {
                            result = Right.CeilingKey(key);
                        }
                    }
                    else
                    {
                        result = Middle.CeilingKey(key);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// CeilingKey that also returns the smallest stored value of the found key; if the first
        /// attempt fails, its value is overwritten by the fallback search.
        /// </summary>
        public int CeilingKeyWithNext(int key, out int value)
        {
            int result;
            if (IsLeaf())
            {
                value = int.MinValue;
                if (Key >= key)
                {
                    if (values != null && values.GetCount() > 0)
                    {
                        value = values.Get(0);
                    }
                    result = Key;
                }
                else
                {
                    result = int.MinValue;
                }
            }
            else
            {
                if (key < SecondKey)
                {
                    int leftCeiling = Left.CeilingKeyWithNext(key, out value);
                    if (leftCeiling == int.MinValue)
                    {
                        result = Middle.CeilingKeyWithNext(key, out value);
                    }
                    else
                    {
                        result = leftCeiling;
                    }
                }
                else
                {
                    if (Right != null)
                    {
                        if (key >= SecondKey && key < ThirdKey)
                        {
                            int middleCeiling = Middle.CeilingKeyWithNext(key, out value);
                            if (middleCeiling == int.MinValue)
                            {
                                result = Right.CeilingKeyWithNext(key, out value);
                            }
                            else
                            {
                                result = middleCeiling;
                            }
                        }
                        else
                        {
                            result = Right.CeilingKeyWithNext(key, out value);
                        }
                    }
                    else
                    {
                        result = Middle.CeilingKeyWithNext(key, out value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the last child down to the largest key and returns that key's smallest stored
        /// value through value.
        /// </summary>
        public int MaxKey(out int value)
        {
            int result;
            if (IsLeaf())
            {
                if (values != null && values.GetCount() > 0)
                {
                    value = values.Get(0);
                }
                else
                {
                    value = int.MinValue;
                }
                result = Key;
            }
            else
            {
                if (Right != null)
                {
                    result = Right.MaxKey(out value);
                }
                else
                {
                    result = Middle.MaxKey(out value);
                }
            }
            return result;
        }

        /// <summary>
        /// Follows Left down to the smallest key and returns that key's smallest stored value.
        /// </summary>
        public int MinKey(out int value)
        {
            int result;
            if (IsLeaf())
            {
                if (values != null && values.GetCount() > 0)
                {
                    value = values.Get(0);
                }
                else
                {
                    value = int.MinValue;
                }
                result = Key;
            }
            else
            {
                result = Left.MinKey(out value);
            }
            return result;
        }

        /// <summary>
        /// Adds Key once per stored value, or once when the key has no list, so the ascending
        /// export repeats a key as many times as it has values.
        /// </summary>
        public void CopyKeysTo(IntList target)
        {
            if (values != null)
            {
                for (int i = 0; i < values.GetCount(); i++)
                {
                    target.Add(Key);
                }
            }
            else
            {
                target.Add(Key);
            }
        }
    }

    /// <summary>
    /// Null when the tree is empty, and a single leaf while only one key is stored.
    /// </summary>
    SortedIntTree.Node root;


    /// <summary>
    /// Adds key with value, or a bare key when value is int.MinValue; an existing key only gains
    /// the value. When the root splits, a new root is placed above the old root and its sibling
    /// with splitKey as the separator, which is how the tree grows taller.
    /// </summary>
    public void AddPair(int key, int value)
    {
        if (root != null)
        {
            int lowKey = int.MinValue;
            int splitKey = int.MinValue;
            SortedIntTree.Node sibling = root.Insert(key, value, out lowKey, out splitKey);
            if (sibling != null)
            {
                SortedIntTree.Node oldRoot = root;
                root = new SortedIntTree.Node(int.MinValue);
                root.Left = oldRoot;
                root.Middle = sibling;
                root.SecondKey = splitKey;
            }
        }
        else
        {
            // The first key makes the root a single leaf.
            root = new SortedIntTree.Node(key, value);
        }
    }

    /// <summary>
    /// Adds key with no value; an existing key is left unchanged.
    /// </summary>
    public void AddKey(int key)
    {
        AddPair(key, int.MinValue);
    }

    /// <summary>
    /// Passing int.MinValue removes the key's smallest value, or the whole key when it has no
    /// values.
    /// </summary>
    public int RemoveKey(int key)
    {
        return RemovePair(key, int.MinValue);
    }

    /// <summary>
    /// Removes value from key, or the smallest value when value is int.MinValue, and the key
    /// disappears once its last value goes. Returns the removed value, or int.MinValue.
    /// </summary>
    public int RemovePair(int key, int value)
    {
        int removed = int.MinValue;
        if (root.IsLeaf())
        {
            if (root.Key == key)
            {
                bool emptied;
                removed = root.RemoveFromKeys(value, out emptied);
                if (emptied)
                {
                    root = null;
                }
            }
        }
        else
        {
            int lowKey;
            bool underflow;
            removed = root.Remove(key, value, out lowKey, out underflow);
            if (underflow)
            {
                // The root kept only one child, so that child becomes the root and the tree is one
                // level shorter.
                root = root.Left;
            }
        }
        return removed;
    }

    public bool ContainsKey(int key)
    {
        return root != null && root.Contains(key);
    }

    public void Clear()
    {
        root = null;
    }

    public void ExportAscending(IntList target)
    {
        ExportKeys(target, true);
    }

    /// <summary>
    /// In-order walk of Left, Middle, then Right; each leaf adds its key once per stored value.
    /// </summary>
    void CollectAscending(SortedIntTree.Node node, IntList target)
    {
        if (!node.IsLeaf())
        {
            CollectAscending(node.Left, target);
            if (node.Middle != null)
            {
                CollectAscending(node.Middle, target);
            }
            if (node.Right != null)
            {
                CollectAscending(node.Right, target);
            }
        }
        else
        {
            node.CopyKeysTo(target);
        }
    }

    /// <summary>
    /// Reverse walk of Right, Middle, then Left. Unlike the ascending walk, each leaf adds its key
    /// once, whatever number of values it holds.
    /// </summary>
    void CollectDescending(SortedIntTree.Node node, IntList target)
    {
        if (!node.IsLeaf())
        {
            if (node.Right != null)
            {
                CollectDescending(node.Right, target);
            }
            if (node.Middle != null)
            {
                CollectDescending(node.Middle, target);
            }
            CollectDescending(node.Left, target);
        }
        else
        {
            target.Add(node.Key);
        }
    }

    /// <summary>
    /// Empties target before filling it, so an empty tree leaves target empty.
    /// </summary>
    public void ExportKeys(IntList target, bool ascending)
    {
        target.SetCount(0);
        if (root == null)
            return;
        if (ascending)
        {
            CollectAscending(root, target);
        }
        else
        {
            CollectDescending(root, target);
        }
    }

    /// <summary>
    /// Writes one line per node, indented two more spaces per level: inner nodes show their
    /// separators and leaves show their key. Null children are skipped by the null check, so
    /// two-child nodes need no special case.
    /// </summary>
    void DescribeNode(string indent, SortedIntTree.Node node, System.Collections.Generic.List<string> lines)
    {
        if (node != null)
        {
            string leafText;
            if (!node.IsLeaf())
            {
                string nodeText = string.Format("Node: Low Second {0};  ", node.SecondKey);
                if (node.Right != null)
                {
                    nodeText += string.Format("Low Third: {0}", node.ThirdKey);
                }
                lines.Add(indent + nodeText);
                DescribeNode(indent + "  ", node.Left, lines);
                DescribeNode(indent + "  ", node.Middle, lines);
                DescribeNode(indent + "  ", node.Right, lines);
            }
            else
            {
                leafText = string.Format("Leaf Key: {0}", node.Key);
                lines.Add(indent + leafText);
            }
        }
    }

    public void DescribeTree(System.Collections.Generic.List<string> lines)
    {
        DescribeNode(string.Empty, root, lines);
    }

    /// <summary>
    /// An empty tree gives int.MinValue, the same marker the search uses for 'no such key'.
    /// </summary>
    public int FindFloor(int key)
    {
        int result;
        if (root != null)
        {
            result = root.FloorKey(key);
        }
        else
        {
            result = int.MinValue;
        }
        return result;
    }

    /// <summary>
    /// As FindFloor, with value also set to int.MinValue on an empty tree.
    /// </summary>
    public int FindFloorWithNext(int key, out int value)
    {
        int result;
        if (root != null)
        {
            result = root.FloorKeyWithNext(key, out value);
        }
        else
        {
            value = int.MinValue;
            result = int.MinValue;
        }
        return result;
    }

    /// <summary>
    /// An empty tree gives int.MinValue, the same as a key above every stored key.
    /// </summary>
    public int FindCeiling(int key)
    {
        int result;
        if (root != null)
        {
            result = root.CeilingKey(key);
        }
        else
        {
            result = int.MinValue;
        }
        return result;
    }

    public int FindCeilingWithNext(int key, out int value)
    {
        int result;
        if (root != null)
        {
            result = root.CeilingKeyWithNext(key, out value);
        }
        else
        {
            value = int.MinValue;
            result = int.MinValue;
        }
        return result;
    }

    /// <summary>
    /// Returns the largest key and its smallest stored value; both are int.MinValue when the tree
    /// is empty.
    /// </summary>
    public int GetMax(out int value)
    {
        int result;
        if (root != null)
        {
            result = root.MaxKey(out value);
        }
        else
        {
            value = int.MinValue;
            result = int.MinValue;
        }
        return result;
    }

    /// <summary>
    /// Returns the smallest key and its smallest stored value; both are int.MinValue when the tree
    /// is empty.
    /// </summary>
    public int GetMin(out int value)
    {
        int result;
        if (root != null)
        {
            result = root.MinKey(out value);
        }
        else
        {
            value = int.MinValue;
            result = int.MinValue;
        }
        return result;
    }
}

[System.Runtime.InteropServices.ComVisible(false)]
public sealed class EmptyHolder
{
}

[System.Runtime.InteropServices.ComVisible(false)]
public struct DoubleRect
{
    public double X1;
    public double Y1;
    public double X2;
    public double Y2;

    public DoubleRect(double x1, double y1, double x2, double y2)
    {
        X1 = x1;
        Y1 = y1;
        X2 = x2;
        Y2 = y2;
    }

    /// <summary>
    /// Returns X1 + X2, twice the horizontal midpoint, so halve it to get the centre. Example: X1 2
    /// and X2 6 give 8, a centre of 4.
    /// </summary>
    public double SumX()
    {
        return X1 + X2;
    }

    public double SumY()
    {
        return Y1 + Y2;
    }
}

[System.Runtime.InteropServices.ComVisible(false)]
public struct DoublePoint
{
    public double X;
    public double Y;
    public DoublePoint(double x, double y)
    {
        X = x;
        Y = y;
    }
}

[System.Runtime.InteropServices.ComVisible(false)]
public struct IntRect
{
    public int X1;
    public int Y1;
    public int X2;
    public int Y2;

    public IntRect(int x1, int y1, int x2, int y2)
    {
        X1 = x1;
        Y1 = y1;
        X2 = x2;
        Y2 = y2;
    }

    /// <summary>
    /// Integer addition is unchecked by default, so very large coordinates wrap around instead of
    /// throwing.
    /// </summary>
    public int SumX()
    {
        return X1 + X2;
    }

    public int SumY()
    {
        return Y1 + Y2;
    }
}

/// <summary>
/// Base for a license and trial check kept in the current user's registry. Subclasses supply the
/// names that form the registry paths, and the divisor that turns the system folder's creation time
/// into the machine number.
/// </summary>
[System.Runtime.InteropServices.ComVisible(false)]
public abstract class LicenseValidator
{
    protected abstract string VendorName();
    protected abstract int TickDivisor();
    protected abstract string ProductName();

    public int FirstLimit = 5;
    public int SecondLimit = 10;

    /// <summary>
    /// With checkTrial set, records a trial start in the registry if none exists yet; the result of
    /// that attempt is ignored.
    /// </summary>
    public LicenseValidator(bool checkTrial)
    {
        if (checkTrial)
        {
            EnsureTrialStart();
        }
    }

    /// <summary>
    /// Builds the trial subkey name from a fixed string by adding 1 + 2*i to the code of character
    /// i, so the name exists only at run time.
    /// </summary>
    private string GetTrialKeyName()
    {
        string result = string.Empty;
        string str = "BINB;";
        for (int i = 0; i < str.Length; i++)
        {
            int num = (int)str[i];
            num += 1 + i * 2;
            result =result+ System.Convert.ToChar(num);
        }
        return result;
    }

    /// <summary>
    /// Shifts a digit up by its position, modulo 10; SubtractDigit undoes it. Example: digit 9 at
    /// position 3 becomes 2.
    /// </summary>
    private int AddDigit(int digit, int position)
    {
        int num = digit + position;
        num %= 10;
        return num;
    }

    /// <summary>
    /// Adding 100 keeps the value non-negative for any position up to 15 before the modulo.
    /// Example: 2 at position 3 gives 99 % 10 = 9, which restores the digit.
    /// </summary>
    private int SubtractDigit(int digit, int position)
    {
        int num = 100 + digit - position;
        num %= 10;
        return num;
    }

    /// <summary>
    /// Splits number into its 16 lowest decimal digits, least significant first; higher digits are
    /// dropped and missing ones are 0.
    /// </summary>
    private int[] ToDigits(long number)
    {
        int[] array = new int[16];
        for (int i = 0; i < 16; i++)
        {
            long num = number % 10L;
            array[i] = (int)num;
            number /= 10L;
        }
        return array;
    }

    /// <summary>
    /// Rebuilds the number starting from the last index, so it inverts ToDigits for values below
    /// 10^16.
    /// </summary>
    private long FromDigits(int[] digits)
    {
        long num = 0L;
        for (int i = digits.Length - 1; i >= 0; i--)
        {
            num = num * 10L + (long)digits[i];
        }
        return num;
    }

    private void Swap(ref int[] digits, int first, int second)
    {
        int num = digits[second];
        digits[second] = digits[first];
        digits[first] = num;
    }

    /// <summary>
    /// Shifts each digit by its position, then exchanges six digit pairs. The pairs don't overlap,
    /// so each swap undoes itself and DecodeNumber can repeat them before taking the shifts back.
    /// Example: input 0 becomes the digits 0 to 9 and then 0 to 5 by position, before swapping.
    /// </summary>
    public long EncodeNumber(long number)
    {
        int[] array = ToDigits(number);
        for (int i = 0; i < 16; i++)
        {
            array[i] = AddDigit(array[i], i);
        }
        Swap(ref array, 1, 7);
        Swap(ref array, 0, 10);
        Swap(ref array, 5, 12);
        Swap(ref array, 3, 11);
        Swap(ref array, 8, 15);
        Swap(ref array, 9, 13);
        return FromDigits(array);
    }

    /// <summary>
    /// Reverses EncodeNumber step by step in the opposite order: the same swaps first, then the
    /// digit shifts removed.
    /// </summary>
    private long DecodeNumber(long number)
    {
        int[] array = ToDigits(number);
        Swap(ref array, 1, 7);
        Swap(ref array, 0, 10);
        Swap(ref array, 5, 12);
        Swap(ref array, 3, 11);
        Swap(ref array, 8, 15);
        Swap(ref array, 9, 13);
        for (int i = 0; i < 16; i++)
        {
            array[i] = SubtractDigit(array[i], i);
        }
        return FromDigits(array);
    }

    /// <summary>
    /// Divides the system folder's creation time in ticks by the subclass's divisor and groups the
    /// digits with dashes. The inserts run from position 12 down to 4, so earlier dashes don't
    /// shift later positions. Example: 1234567890123 becomes 1234-5678-9012-3. A result shorter
    /// than 12 characters makes Insert throw.
    /// </summary>
    public string GetMachineCode()
    {
        string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
        DateTime creationTime = System.IO.Directory.GetCreationTime(path);
        long ticks = creationTime.Ticks / (long)(TickDivisor());
        string text = ticks.ToString();
        text = text.Insert(12, "-");
        text = text.Insert(8, "-");
        text = text.Insert(4, "-");
        return text;
    }

    /// <summary>
    /// Compares a decoded license number with the same creation-time value that GetMachineCode
    /// shows before its dashes are added.
    /// </summary>
    private bool MatchesMachine(long code)
    {
        string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
        DateTime creationTime = System.IO.Directory.GetCreationTime(path);
        return MatchesCreationTicks(creationTime.Ticks, code);
    }

    /// <summary>
    /// Overridable comparison; the base requires exact equality after the integer division by
    /// TickDivisor.
    /// </summary>
    protected virtual bool MatchesCreationTicks(long ticks, long code)
    {
        long num = ticks / (long)(TickDivisor());
        return num == code;
    }

    /// <summary>
    /// Reads the LicKey string from the product's subkey under the current user's Software hive,
    /// opened read-only. Returns empty when the subkey is missing and null when the value is
    /// missing; a non-string value makes the cast throw. The key is closed even when reading fails.
    /// </summary>
    protected string ReadStoredKey()
    {
        string result = string.Empty;
        Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Dranenex\\" + ProductName(), false);
        if (registryKey != null)
        {
            try
            {
                result = (string)registryKey.GetValue("LicKey");
            }
            finally
            {
                registryKey.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Treats a missing or empty stored key as 0, which Validate reads as no license.
    /// </summary>
    private long ReadStoredNumber()
    {
        string str;
        return (str = ReadStoredKey()) != null && str.Length != 0 ? ParseLicenseKey(str) : 0L;
    }

    /// <summary>
    /// Removes every dash and parses the rest as a long. Any parse failure, including overflow or
    /// stray characters, returns 0.
    /// </summary>
    public long ParseLicenseKey(string key)
    {
        string text = string.Empty;
        for (int i = 0; i < key.Length; i++)
        {
            if (key[i] != '-')
            {
                text = text + key[i];
            }
        }
        try
        {
            return long.Parse(text);
        }
        catch
        {
        }
        return 0L;
    }

    /// <summary>
    /// Puts back the dashes that ParseLicenseKey strips: numbers longer than 12 digits get dashes
    /// at 12, 8 and 4, working backwards, and shorter numbers stay as plain digits. Example:
    /// 1234567890123 becomes 1234-5678-9012-3.
    /// </summary>
    public string FormatLicenseKey(long number)
    {
        string text = number.ToString();
        bool flag = text.Length > 12;
        if (flag)
        {
            text = text.Insert(12, "-");
            text = text.Insert(8, "-");
            text = text.Insert(4, "-");
        }
        return text;
    }

    /// <summary>
    /// The trial subkey path is built from VendorName and the computed name, and is separate from
    /// the product's license subkey.
    /// </summary>
    private string GetTrialKeyPath()
    {
        return "Software\\Microsoft\\" + VendorName() + "\\" + GetTrialKeyName();
    }

    /// <summary>
    /// Makes sure the trial subkey exists. An existing subkey is kept as it is, so the first
    /// recorded start date stays. Otherwise the subkey is created and its default value set to the
    /// current date packed as Year*20000 + Month*200 + Day*2. Returns false if creating or writing
    /// fails.
    /// </summary>
    private bool EnsureTrialStart()
    {
        Microsoft.Win32.RegistryKey registryKey = null;
        try
        {
            registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetTrialKeyPath(), false);
            bool flag = registryKey != null;
            if (flag)
            {
                registryKey.Close();
                return true;
            }
        }
        catch
        {
        }
        // Errors while opening fall through to this creation attempt instead of ending the method.
        try
        {
            registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(GetTrialKeyPath(), Microsoft.Win32.RegistryKeyPermissionCheck.Default);
            bool flag2 = registryKey == null;
            if (flag2)
            {
                return false;
            }
        }
        catch
        {
            return false;
        }
        try
        {
            DateTime now = DateTime.Now;
            // Month*200 is at most 2400 and Day*2 at most 62, so the parts never overlap, and
            // dividing by 20000, 200 and 2 recovers them. Example: month 3 and day 9 contribute
            // 600 + 18 = 618.
            long num = (long)now.Year * 20000L + (long)now.Month * 200L + (long)now.Day * 2L;
            try
            {
                registryKey.SetValue(string.Empty, num, Microsoft.Win32.RegistryValueKind.QWord);
            }
            catch
            {
                return false;
            }
        }
        finally
        {
            // Runs on every exit from the block, including the early return when SetValue fails.
            registryKey.Close();
        }
        return true;
    }

    /// <summary>
    /// While the days since a fixed reference date are fewer than TrialDays, returns false without
    /// touching the registry. After that it reads the recorded start. A missing subkey is created
    /// now, and counts as expired only if that fails. A read or unpack failure counts as expired.
    /// Otherwise the trial is expired once more than TrialDays whole days have passed since the
    /// start.
    /// </summary>
    public bool IsTrialExpired()
    {
        DateTime dateTime = new DateTime(2012, 2, 15);
        TimeSpan timeSpan = DateTime.Now.Subtract(dateTime);
        bool flag = timeSpan.Days < TrialDays();
        bool result;
        if (flag)
        {
            result = false;
        }
        else
        {
            Microsoft.Win32.RegistryKey registryKey = null;
            try
            {
                registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetTrialKeyPath(), false);
                bool flag2 = registryKey == null;
                if (flag2)
                {
                    result = !EnsureTrialStart();
                    return result;
                }
            }
            catch
            {
                result = true;
                return result;
            }
            long num = 0L;
            long num2 = 0L;
            long num3 = 0L;
            try
            {
                try
                {
                    // GetValue returns the boxed int 0 when the value is missing, and unboxing
                    // that to long throws, so a missing value is reported as expired through the
                    // catch.
                    long num4 = (long)registryKey.GetValue(string.Empty, 0);
                    // Undoes the packing from EnsureTrialStart: first the year, then the month,
                    // then the day.
                    num = checked(num4 / 20000L);
                    num4 %= 20000L;
                    num2 = checked(num4 / 200L);
                    num4 %= 200L;
                    num3 = checked(num4 / 2L);
                }
                catch
                {
                    result = true;
                    return result;
                }
            }
            finally
            {
                registryKey.Close();
            }
            // This line is outside the catch, so parts that don't form a valid date make the
            // constructor throw ArgumentOutOfRangeException to the caller.
            dateTime = new DateTime((int)num, (int)num2, (int)num3);
            timeSpan = DateTime.Now.Subtract(dateTime);
            result = (timeSpan.Days > TrialDays());
        }
        return result;
    }

    /// <summary>
    /// Trial length in days; subclasses may override it.
    /// </summary>
    protected virtual int TrialDays()
    {
        return 15;
    }

    /// <summary>
    /// Creates the product subkey if needed and writes key as LicKey, where ReadStoredKey and
    /// Validate look for it. The text is stored as given, without checks.
    /// </summary>
    public void StoreLicenseKey(string key)
    {
        Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Dranenex\\" + ProductName());
        if (registryKey != null)
        {
            try
            {
                registryKey.SetValue("LicKey",key);
            }
            finally
            {
                registryKey.Close();
            }
        }
    }

    protected virtual void OnReset()
    {
    }

    /// <summary>
    /// Reads LogDate as a DateTime in binary form. If it is more than seven days old, stores the
    /// current time and passes the stored key to OnKeyLoaded. A missing or non-long LogDate becomes
    /// 1, a moment far in the past, so the first call fires the callback.
    /// </summary>
    private void RefreshKeyLog()
    {
        Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Dranenex\\" + ProductName());
        if (registryKey != null)
        {
            try
            {
                long val = 1L;
                try
                {
                    val = (long)registryKey.GetValue("LogDate", 1L);
                }
                catch
                {
                    val = 1L;
                }
                // FromBinary restores the DateTime written by ToBinary below, including its kind.
                DateTime dateTime = DateTime.FromBinary(val);
                TimeSpan timeSpan = DateTime.Now.Subtract(dateTime);
                bool flag = timeSpan.Days > 7;
                if (flag)
                {
                    val = DateTime.Now.ToBinary();
                    registryKey.SetValue("LogDate", val, Microsoft.Win32.RegistryValueKind.QWord);
                    // The callback gets the key as stored, which may be empty or null.
                    OnKeyLoaded(ReadStoredKey());
                }
            }
            finally
            {
                registryKey.Close();
            }
        }
    }

    /// <summary>
    /// Hook called from Validate's periodic refresh with the stored key text; the base does
    /// nothing.
    /// </summary>
    public virtual void OnKeyLoaded(string key)
    {
    }

    /// <summary>
    /// Refreshes the key log first, then decodes the stored license number and checks it against
    /// this machine's creation-time value. A missing, empty or unparsable key gives false without
    /// any comparison.
    /// </summary>
    public bool Validate()
    {
        RefreshKeyLog();
        long num = ReadStoredNumber();
        bool flag = num == 0L;
        bool result;
        if (flag)
        {
            result = false;
        }
        else
        {
            num = DecodeNumber(num);
            result = MatchesMachine(num);
        }
        return result;
    }

    public int GetTickDivisor()
    {
        return TickDivisor();
    }
}

[System.Runtime.InteropServices.ComVisible(false)]
public sealed class BestCandidateSelector : SheetSelectorBase
{
    /// <summary>
    /// Scans every part and keeps the usable one with the largest area that fits within PositionX
    /// by PositionY and passes FitsWithKerf. It stores that part's index in SelectedIndex and
    /// whether it is turned in Rotated. Returns true only when some part was chosen; when it
    /// returns false, those members keep whatever they held.
    /// </summary>
    protected override bool Select()
    {
        long bestArea = 0L;
        for (int i = 0; i < Parts.Length; i++)
        {
            NestPart part = Parts[i];
            if (IsUsable(i))
            {
                // The turned orientation is tried only when the upright size exceeds the limits,
                // and it also needs CanRotate. An upright fit that FitsWithKerf rejects is not
                // retried turned.
                if (part.Width <= PositionX && part.Height <= PositionY)
                {
                    if (FitsWithKerf(part.Width, part.Height))
                    {
                        long area = part.GetArea();
                        // The comparison is strict, so among equal areas the first part in the
                        // array wins, and a part of area 0 is never picked.
                        if (area > bestArea)
                        {
                            bestArea = area;
                            SelectedIndex = i;
                            Rotated = false;
                        }
                    }
                }
                else
                {
                    // Width and height swap roles for the turned check, both in the size test and
                    // in FitsWithKerf.
                    if (part.CanRotate() && part.Height <= PositionX && part.Width <= PositionY && FitsWithKerf(part.Height, part.Width))
                    {
                        long area = part.GetArea();
                        if (area > bestArea)
                        {
                            bestArea = area;
                            SelectedIndex = i;
                            Rotated = true;
                        }
                    }
                }
            }
        }
        return bestArea > 0L;
    }
}
