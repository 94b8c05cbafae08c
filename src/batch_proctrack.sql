CREATE TABLE batch_proctrack
(
    workflow_name VARCHAR(100) NOT NULL,
    proc_id INTEGER,
    current_task_name VARCHAR(100)
);
