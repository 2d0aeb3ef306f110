/*
 * Checks that EloACL parses and writes ACL strings in the standard format and in the 12 format,
 * that entries can be sorted by user ID, and how EloACE lists its rights as letters.
 */
using Belveza.DMS.EloNativeClient.ELO.Security;
using Xunit;

namespace Belveza.DMS.EloNativeClient.Tests
{
	public class SecurityTests
	{
		[Fact]
		public void AclReadsAndWritesTheStandardFormat()
		{
			// This string holds two entries; the second has KeyID 33 and UserID -1, and ToString
			// gives back exactly the input.
			EloACL acl = new EloACL("7DFAAA6BBBAA");

			Assert.False(acl.Is12Format);
			Assert.Equal(2, acl.Count);
			Assert.Equal(5, acl[0].UserID);
			Assert.Equal(EloACERights.Read | EloACERights.Write, acl[0].Rights);
			Assert.Equal(33, acl[1].KeyID);
			Assert.Equal(-1, acl[1].UserID);
			Assert.Equal(EloACERights.Read, acl[1].Rights);
			Assert.Equal("7DFAAA6BBBAA", acl.ToString());
		}

		[Fact]
		public void GrantRightSwitchesToThe12FormatAndReadsBack()
		{
			EloACL acl = new EloACL();
			// Adding a Grant right switches the ACL to the 12 format, and the string it writes
			// parses back to the same entry.
			acl.AddEntry(10, EloACERights.Grant | EloACERights.Read);

			Assert.True(acl.Is12Format);
			Assert.Equal("1-77KAAA", acl.ToString());

			EloACL parsed = new EloACL(acl.ToString());
			Assert.True(parsed.Is12Format);
			Assert.Equal(10, parsed[0].UserID);
			Assert.Equal(EloACERights.Grant | EloACERights.Read, parsed[0].Rights);
		}

		[Fact]
		public void SortByUserIdOrdersTheEntries()
		{
			EloACL acl = new EloACL();
			acl.AddEntry(9, EloACERights.Read);
			acl.AddEntry(2, EloACERights.Write);

			// Sorting reorders the entries by UserID, and ToString follows the new order.
			acl.SortByUserId();

			Assert.Equal(2, acl[0].UserID);
			Assert.Equal(9, acl[1].UserID);
			Assert.Equal("7CCAAA7BJAAA", acl.ToString());
		}

		[Fact]
		public void RightsAsStringNamesEachRightInOrder()
		{
			EloACE ace = new EloACE();
			ace.Rights = EloACERights.List | EloACERights.Delete | EloACERights.Read;
			// Letters come out in a fixed order, not in the order the flags were combined: with
			// all six rights set, R, W, D, E, L, P.
			Assert.Equal("RDL", ace.RightsAsString);

			ace.Rights = EloACERights.Grant | EloACERights.List | EloACERights.EditDoc | EloACERights.Delete | EloACERights.Write | EloACERights.Read;
			Assert.Equal("RWDELP", ace.RightsAsString);
		}
	}
}
