<%@ Page Language="C#" Inherits="TalteDex.Actions" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>TalteDex: Learning Resources Converter</title>
	<script type="text/javascript">
		function Show(id) {
			var details = document.getElementById(id);
			details.style.visibility = "visible";
			details.style.display = "block";
		}
		function Hide(id) {
			var details = document.getElementById(id);
			details.style.visibility = "hidden";
			details.style.display = "none";
		}
	</script>
</head>
<body>
	<form id="ActionsForm" runat="server">
		<asp:Literal ID="BreadCrumbsLiteral" runat="server" />
		<asp:Literal ID="ShowErrorLiteral" runat="server" />
		<asp:Panel ID="FormPanel" runat="server">
			<h3>Source package</h3>
			<asp:Literal ID="SourceDetailsLiteral" runat="server" />
			<h3>Target package</h3>
			<asp:TextBox ID="TargetNameTextBox" runat="server" Columns="60" />
			<asp:RequiredFieldValidator ID="TargetNameRequiredFieldValidator" runat="server" ControlToValidate="TargetNameTextBox" ErrorMessage="A target name is required." />
			<h3>Converters</h3>
			<asp:CheckBox ID="ShowOnlyValidConvertersCheckBox" runat="server" AutoPostBack="true" Text="Show only the converters valid for this package" /><br />
			<asp:Literal ID="AvailablesConvertersLiteral" runat="server" />
			<asp:RadioButtonList ID="AvailablesConvertersRadioButtonList" runat="server" />
			<asp:Button ID="DoConvertButton" runat="server" Text="Convert" OnCommand="DoConvertButton_Command" />
		</asp:Panel>
		<asp:Literal ID="ConversionResultLiteral" runat="server" />
	</form>
</body>
</html>
