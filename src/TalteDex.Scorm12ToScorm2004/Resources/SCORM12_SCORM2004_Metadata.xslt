<?xml version="1.0" encoding="UTF-8"?>
<xsl:stylesheet xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:lom_strict="http://www.imsglobal.org/xsd/imsmd_rootv1p2p1" xmlns="http://ltsc.ieee.org/xsd/LOM" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" exclude-result-prefixes="lom_strict" version="1.0">
	<xsl:output encoding="utf-8"/>
	<xsl:template match="lom_strict:lom">
		<lom xsi:schemaLocation="http://ltsc.ieee.org/xsd/LOM lomStrict.xsd">
			<xsl:apply-templates/>
		</lom>
	</xsl:template>
	<xsl:template match="lom_strict:*">
		<xsl:element name="{local-name()}"><xsl:apply-templates/></xsl:element>
	</xsl:template>
	<xsl:template match="lom_strict:langstring">
		<string>
			<xsl:if test="@xml:lang"><xsl:attribute name="language"><xsl:value-of select="@xml:lang"/></xsl:attribute></xsl:if>
			<xsl:value-of select="."/>
		</string>
	</xsl:template>
	<!-- a vocabulary's source and value hold their plain text -->
	<xsl:template match="lom_strict:source|lom_strict:value">
		<xsl:element name="{local-name()}"><xsl:value-of select="."/></xsl:element>
	</xsl:template>
</xsl:stylesheet>
