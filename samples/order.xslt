<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" indent="yes"/>
	<xsl:template match="/EDIFACT">
		<Order type="{UNH/UNH02/UNH0201}" reference="{UNH/UNH01}">
			<Number><xsl:value-of select="BGM/BGM02"/></Number>
			<Date><xsl:value-of select="DTM/DTM01/DTM0102"/></Date>
			<Buyer><xsl:value-of select="NAD[NAD01='BY']/NAD02/NAD0201"/></Buyer>
			<Quantity><xsl:value-of select="QTY/QTY01/QTY0102"/></Quantity>
		</Order>
	</xsl:template>
</xsl:stylesheet>
