<%@ Page Language="C#" AutoEventWireup="true" CodeFile="NEFTTransactions.aspx.cs" Inherits="PaymentGateway_NEFTTransactions" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>NEFT Transactions</title>
    <link id="cssPerProduct" runat="server" rel="stylesheet" type="text/css" />
    <link id="stylePerProduct" runat="server" rel="stylesheet" type="text/css" />
    <script type="text/javascript">
        // Hands the response back to the window that opened the page
        function sendResponse() {
            var response = document.getElementById('<%= hdfldresponse.ClientID %>').value;
            if (window.opener) window.opener.postMessage(response, '*');
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:HiddenField ID="hdflduid" runat="server" />
        <asp:HiddenField ID="hdfldprd" runat="server" />
        <asp:HiddenField ID="hdfldresponse" runat="server" />
        <p>Bank: <asp:DropDownList ID="ddlBankDisplayName" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlBankDisplayName_SelectedIndexChanged" /></p>
        <p>Bank name: <asp:Label ID="lblBankMessage" runat="server" /></p>
        <p>Account no: <asp:Label ID="lblAccountNo" runat="server" /></p>
        <p>IFSC: <asp:Label ID="lblIFSCCode" runat="server" /></p>
        <p>Account type: <asp:Label ID="lblAccountType" runat="server" /></p>
        <p>NEFT reference no: <input type="text" id="txttxnReference" runat="server" />
            <asp:Label ID="lblErrorTxnReference" runat="server" /></p>
        <p>Amount: <input type="text" id="txtAmount" runat="server" />
            <asp:Label ID="lblErrorAmount" runat="server" /></p>
        <p>Remarks: <asp:TextBox ID="txtRemarks" runat="server" TextMode="MultiLine" /></p>
        <asp:Button ID="btnSave" runat="server" Text="Submit" OnClick="btnSave_Click" />
        <asp:Label ID="lblMessage" runat="server" />
    </form>
</body>
</html>
