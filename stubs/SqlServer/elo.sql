-- Schema of an ELO archive database for the SQL Server stand-in (SQLite): the tables that EloArchive names,
-- with the columns that the EloNativeClient reads and writes, and the archive's root object (objid 1).
CREATE TABLE objekte (
	objid int NOT NULL PRIMARY KEY,
	objparent int,
	objtype int,
	objshort varchar(255) COLLATE NOCASE,
	objdesc varchar(4000) COLLATE NOCASE,
	objidate int,
	objxdate int,
	objmask int,
	objguid varchar(40) COLLATE NOCASE,
	objdoc int,
	objuser int,
	objlock int,
	objchildcount int,
	objstatus int,
	objhistcount int,
	objflags int,
	objtstamp varchar(20) COLLATE NOCASE,
	replset varchar(255) COLLATE NOCASE
);

CREATE TABLE relation (
	relid INTEGER PRIMARY KEY AUTOINCREMENT,
	parentid int,
	objectid int,
	relstatus int,
	reltstamp varchar(20) COLLATE NOCASE,
	ordinal int
);

CREATE TABLE objkeys (
	parentid int NOT NULL,
	okeyno int NOT NULL,
	okeyname varchar(50) COLLATE NOCASE,
	okeydata varchar(255) COLLATE NOCASE,
	okeyudata varchar(255) COLLATE NOCASE,
	PRIMARY KEY (parentid, okeyno)
);

CREATE TABLE dochistory (
	documentid int NOT NULL PRIMARY KEY,
	objectid int,
	docmd5 varchar(40) COLLATE NOCASE,
	docflags int,
	docstatus int,
	doctstamp varchar(20) COLLATE NOCASE,
	histcomment varchar(255) COLLATE NOCASE,
	histversion varchar(50) COLLATE NOCASE,
	createdate int,
	docguid varchar(40) COLLATE NOCASE,
	userid int,
	histid varbinary(16)
);

CREATE TABLE docmasks (
	maskno int NOT NULL PRIMARY KEY,
	maskname varchar(255) COLLATE NOCASE,
	maskbarcode varchar(255) COLLATE NOCASE,
	maskkey int,
	maskindex varchar(255) COLLATE NOCASE,
	maskdkind int,
	masktext varchar(4000) COLLATE NOCASE,
	lifetime varchar(50) COLLATE NOCASE,
	masklock int,
	maskflags int,
	maskposinfo varchar(255) COLLATE NOCASE,
	masktstamp varchar(20) COLLATE NOCASE,
	maskflowid int
);

CREATE TABLE masklines (
	maskno int NOT NULL,
	mlineno int NOT NULL,
	linebez varchar(255) COLLATE NOCASE,
	linekey varchar(50) COLLATE NOCASE,
	linemax int,
	linemin int,
	linetype int,
	lineflags int,
	PRIMARY KEY (maskno, mlineno)
);

CREATE TABLE haftnotiz (
	noteid int NOT NULL PRIMARY KEY,
	parentid int,
	notetype int,
	pidesc varchar(4000) COLLATE NOCASE,
	createdate int,
	noteguid varchar(40) COLLATE NOCASE,
	pageno int,
	xpos int,
	ypos int,
	width int,
	height int,
	color int,
	hlock int,
	notestatus int,
	userid int,
	notetstamp varchar(20) COLLATE NOCASE
);

CREATE TABLE replsetnames (
	rsid int NOT NULL PRIMARY KEY,
	rsname varchar(255) COLLATE NOCASE
);

CREATE TABLE workflowtempl (
	wf_flowid int NOT NULL,
	wf_nodeid int NOT NULL,
	wf_flow_name varchar(255) COLLATE NOCASE,
	wf_node_type int,
	wf_name varchar(255) COLLATE NOCASE,
	wf_nodeflags int,
	wf_comment varchar(4000) COLLATE NOCASE,
	wf_alert_wait int,
	wf_alert_begin int,
	wf_alert_to int,
	pos_x int,
	pos_y int,
	wf_prio int,
	wf_userterminate varchar(255) COLLATE NOCASE,
	PRIMARY KEY (wf_flowid, wf_nodeid)
);

CREATE TABLE workflowactivedoc (
	wf_flowid int NOT NULL,
	wf_nodeid int NOT NULL,
	wf_flow_name varchar(255) COLLATE NOCASE,
	wf_node_type int,
	wf_name varchar(255) COLLATE NOCASE,
	wf_nodeflags int,
	wf_comment varchar(4000) COLLATE NOCASE,
	wf_alert_wait int,
	wf_alert_begin int,
	wf_alert_to int,
	pos_x int,
	pos_y int,
	wf_prio int,
	wf_userterminate varchar(255) COLLATE NOCASE,
	wf_eloobjid int,
	wf_locked_owner int,
	wf_in_use_date int,
	wf_completion_date int,
	wf_is_next bit,
	wf_terminate int,
	wf_activate int,
	wf_duedate int,
	PRIMARY KEY (wf_flowid, wf_nodeid)
);

INSERT INTO objekte (objid, objparent, objtype, objshort, objdesc, objidate, objxdate, objmask, objguid, objdoc,
	objuser, objlock, objchildcount, objstatus, objhistcount, objflags, objtstamp, replset)
VALUES (1, 0, 0, 'ELO', '', 0, 0, 0, '(00000000-0000-0000-0000-000000000001)', 0,
	0, -1, 0, 0, 0, 1073741825, '', '');
